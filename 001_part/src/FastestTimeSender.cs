using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

/// <summary>
/// Uploads the player's fastest level times to the game's server when there are new ones. Also
/// holds the server's address and the shared secret that request checksums use.
/// </summary>
public class FastestTimeSender : MonoBehaviour
{
	/// <summary>
	/// The production server. GameManagement logs an error when this differs, so the override
	/// below is for development and tests only.
	/// </summary>
	public static string apiURL = "https://api.game.example";
	public static string secret = "REPLACE_WITH_API_SECRET";

	private static FastestTimeSender instance;

	private bool isSending;

	public class TimingsJSON {
		public string device_id;
		public string name;
		public Dictionary<string, float> timings;
	}

	public class ResponseJSON {
		public string status;
		public string failure_reason;
	}

	static FastestTimeSender() {
		// Points the game at another server, e.g. a local stand-in.
		string url = Environment.GetEnvironmentVariable("GAME_API_URL");
		if (!string.IsNullOrEmpty(url)) {
			apiURL = url.TrimEnd('/');
		}
	}

	/// <summary>
	/// Made on first use if the scene has none, and kept across scenes.
	/// </summary>
	public static FastestTimeSender GetInstance() {
		if (instance == null) {
			new GameObject("Fastest Time Sender").AddComponent<FastestTimeSender>();
		}
		return instance;
	}

	void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(this.gameObject);
		}
	}

	/// <summary>
	/// Does nothing unless savedData.uploadNewTimings is set, or while an upload is on its way.
	/// </summary>
	public void SendTimings() {
		if (!GameManagement.GetInstance().savedData.uploadNewTimings || this.isSending) {
			return;
		}
		StartCoroutine(this._SendTimings());
	}

	IEnumerator _SendTimings() {
		this.isSending = true;
		SavedData savedData = GameManagement.GetInstance().savedData;

		TimingsJSON entry = new TimingsJSON();
		entry.device_id = SystemInfo.deviceUniqueIdentifier;
		entry.name = savedData.name;
		entry.timings = new Dictionary<string, float>();
		// Only completed levels with a time, and only those the scene list marks for timings.
		foreach (KeyValuePair<string, SceneSavedData> scene in savedData.sceneNameToSceneSavedData) {
			SceneInfo sceneInfo = GameManagement.GetInstance().SceneNameToSceneInfo(scene.Key);
			if (sceneInfo == null || !sceneInfo.includeInTimings) {
				continue;
			}
			if (scene.Value.completed && scene.Value.fastestTime > 0f) {
				entry.timings[scene.Key] = scene.Value.fastestTime;
			}
		}

		string json = JsonConvert.SerializeObject(entry);
		string url = apiURL + "/v1/timings";

		using (UnityWebRequest www = UnityWebRequest.Put(url, json)) {
			www.SetRequestHeader("Content-Type", "application/json");
			yield return www.Send();

			if (www.isNetworkError) {
				Debug.LogWarning("Timings upload failed: " + www.error);
			} else {
				ResponseJSON j = null;
				try {
					j = JsonConvert.DeserializeObject(www.downloadHandler.text, typeof(ResponseJSON)) as ResponseJSON;
				} catch (JsonException) {
				}
				if (j != null && j.status == "success") {
					Debug.Log("Timings uploaded (" + entry.timings.Count + ")");
					savedData.uploadNewTimings = false;
					savedData.Save();
				} else {
					Debug.LogWarning("Timings upload refused: " + (j == null ? "response could not be parsed" : j.failure_reason));
				}
			}
		}
		this.isSending = false;
	}
}
