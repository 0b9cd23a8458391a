/*
 * One row of the host list. Init fills in the host name, scene name, player count and scene
 * thumbnail, and keeps the address, port and host type. Launch checks the scene and its version,
 * then asks GameEntrySceneController to join a LAN or internet match.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking.Match;

public class HostListItem : MonoBehaviour
{
	#region Types
	public enum HostType {
		LAN,
		Internet
	}
	#endregion

	#region Public
	public HostType hostType;
	public Image sceneImageUI;
	public Text hostNameUI;
	public Text sceneNameUI;
	public Text playersUI;
	public Button launchButtonUI;

	public string hostAddress;
	public int sceneVersion;
	public int hostPort;
	public MatchInfoSnapshot matchInfoSnapshot;

	[HideInInspector]
	public float lastTimeUpdated;
	#endregion


	public void Init(HostType hostType, string hostName, string sceneName, int sceneVersion,
	                 string hostAddress, int hostPort, int numPlayers, int maxPlayers, MatchInfoSnapshot matchInfoSnapshot = null) {


		// Thumbnails are looked up by scene name; if none exists the sprite is null and the Image
		// falls back to its own sprite.
		Sprite sceneImage = Resources.Load("Scene Thumbnails/" + sceneName, typeof(Sprite)) as Sprite;
		this.hostType = hostType;
		hostNameUI.text = hostName;
		sceneNameUI.text = sceneName;
		this.sceneVersion = sceneVersion;
		// Example: 2 and 4 give "2 of 4 Players".
		playersUI.text = string.Empty + numPlayers + " of " + maxPlayers + " Players";
		sceneImageUI.overrideSprite = sceneImage;
		this.matchInfoSnapshot = matchInfoSnapshot;

		this.hostAddress = hostAddress;
		this.hostPort = hostPort;
		lastTimeUpdated = Time.time;


	}

	public void Launch() {
		// The scene is looked up by the shown name label, so that text must stay the plain scene
		// name.
		SceneInfo sceneInfo = GameManagement.GetInstance ().SceneNameToSceneInfo (sceneNameUI.text);


		//LAN host client may not have this scene on their disc
		if (sceneInfo == null) {
			GameManagement.GetInstance ().ShowError ("You don't have this map. Please update Explodey to latest.", "ERROR");
			return;
		}
		//No scene version = no network version checking
		if (sceneVersion == -1) {

		} else if (sceneVersion < sceneInfo.sceneVersion) {
			// Example: a host on scene version 3, joined from a client whose local scene is
			// version 4, lands here; a host version of -1 skips all version checks.
			GameManagement.GetInstance ().ShowError ("The host is running an old copy of Explodey. Ask them to update to latest.", "ERROR");
			return;
		} else if (sceneVersion > sceneInfo.sceneVersion) {
			GameManagement.GetInstance ().ShowError ("You are running an older copy of Explodey than the host. Please update to latest!", "ERROR");
			return;
		}
		if (hostType == HostType.LAN) {
			GameEntrySceneController.GetInstance ().StartJoinLANMatch (sceneNameUI.text, hostAddress, hostPort);
		} else if (hostType == HostType.Internet) {
			GameEntrySceneController.GetInstance ().StartJoinInternetMatch (sceneNameUI.text, hostAddress, hostPort);
		} else {
			Debug.LogError ("Host type unrecognized: " + hostType);
		}
	}
}
