using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

/// <summary>
/// Hat exchange through the game's server: this device gets its own 8-digit code to hand out, and
/// claiming another player's code gives a common hat. The server decides which codes are good.
/// </summary>
public class HatExchangeController : MonoBehaviour
{
	private static HatExchangeController instance;

	private bool isRegistering;

	public class RegisterRequestJSON {
		public string device_id;
	}

	public class ClaimRequestJSON {
		public string device_id;
		public string code;
	}

	public class ResponseJSON {
		public string status;
		public string failure_reason;
		public string code;
	}

	/// <summary>
	/// Made on first use if the scene has none, and kept across scenes.
	/// </summary>
	public static HatExchangeController GetInstance() {
		if (instance == null) {
			new GameObject("Hat Exchange Controller").AddComponent<HatExchangeController>();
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
	/// Asks the server for this device's code, unless it is already saved or being asked for. The
	/// UI polls this, so a failed request is simply tried again on the next poll.
	/// </summary>
	public void RegisterForHatCode() {
		if (GameManagement.GetInstance().savedData.myHatExchangeCode != null || this.isRegistering) {
			return;
		}
		StartCoroutine(this._RegisterForHatCode());
	}

	IEnumerator _RegisterForHatCode() {
		this.isRegistering = true;
		RegisterRequestJSON entry = new RegisterRequestJSON();
		entry.device_id = SystemInfo.deviceUniqueIdentifier;

		using (UnityWebRequest www = UnityWebRequest.Put(FastestTimeSender.apiURL + "/v1/hats/register", JsonConvert.SerializeObject(entry))) {
			www.SetRequestHeader("Content-Type", "application/json");
			yield return www.Send();

			if (www.isNetworkError) {
				Debug.LogWarning("Hat code registration failed: " + www.error);
			} else {
				ResponseJSON j = ParseResponse(www.downloadHandler.text);
				if (j != null && j.status == "success") {
					Debug.Log("Hat code registered: " + j.code);
					SavedData savedData = GameManagement.GetInstance().savedData;
					savedData.myHatExchangeCode = j.code;
					savedData.Save();
				} else {
					Debug.LogWarning("Hat code registration refused: " + (j == null ? "response could not be parsed" : j.failure_reason));
				}
			}
		}
		this.isRegistering = false;
	}

	/// <summary>
	/// On success the code is recorded as used, a common hat is given and onSuccess is called; on
	/// failure onFailure gets the reason.
	/// </summary>
	public void ClaimHatCode(string code, Action onSuccess, Action<string> onFailure) {
		if (GameManagement.GetInstance().savedData.hatClaimCodesUsed.ContainsKey(code)) {
			onFailure("You have already used this code");
			return;
		}
		StartCoroutine(this._ClaimHatCode(code, onSuccess, onFailure));
	}

	IEnumerator _ClaimHatCode(string code, Action onSuccess, Action<string> onFailure) {
		ClaimRequestJSON entry = new ClaimRequestJSON();
		entry.device_id = SystemInfo.deviceUniqueIdentifier;
		entry.code = code;

		using (UnityWebRequest www = UnityWebRequest.Put(FastestTimeSender.apiURL + "/v1/hats/claim", JsonConvert.SerializeObject(entry))) {
			www.SetRequestHeader("Content-Type", "application/json");
			yield return www.Send();

			if (www.isNetworkError) {
				onFailure("Failure connecting: " + www.error);
				yield break;
			}

			ResponseJSON j = ParseResponse(www.downloadHandler.text);
			if (j == null) {
				onFailure("Failed: Response could not be parsed (contact support)");
			} else if (j.status == "success") {
				Debug.Log("Hat code claimed: " + code);
				SavedData savedData = GameManagement.GetInstance().savedData;
				// The code is kept with the id of the hat it gave (-1 when every common hat was
				// already owned), and saved either way.
				int hatID = GameManagement.GetInstance().GiveCommonHat();
				savedData.hatClaimCodesUsed[code] = string.Empty + hatID;
				savedData.Save();
				onSuccess();
			} else {
				onFailure(j.failure_reason);
			}
		}
	}

	static ResponseJSON ParseResponse(string text) {
		try {
			return JsonConvert.DeserializeObject(text, typeof(ResponseJSON)) as ResponseJSON;
		} catch (JsonException) {
			return null;
		}
	}
}
