/*
 * Keeps one persistent instance that other code reaches through GetInstance. Awake claims the
 * static slot, keeps it across scene loads and loads SavedData. In builds not marked for public
 * distribution it also calls SRDebug.Init and checks the item catalogs for duplicate order values.
 * The inspector-filled catalogs are searched linearly by id or name.
 * sceneToSceneCompletionRequired maps each locked scene to the scene that unlocks it, and
 * IsSceneUnlocked, GetNextSceneInfo and GetFarthestCompletedScene all read it. Setters write to
 * savedData and save at once, and the UI methods forward to the modals and loading screen.
 */
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class GameManagement : MonoBehaviour {
	public HelicopterController defaultHelicopterPrefab;
	public SceneInfo[] multiplayerSceneInfos;
	public SceneInfo[] singleplayerSceneInfos;
	public AvatarInfo[] avatarInfos;
	public ShipInfo[] shipInfos;
	public HatInfo[] hatInfos;
	public CigarInfo[] cigarInfos;
	public BlasterInfo[] blasterInfos;
	public RocketInfo[] rocketInfos;
	public BombInfo[] bombInfos;

	public string[] tips;

	public SavedData savedData;
	[SerializeField]
	public StringStringDictionary sceneToSceneCompletionRequired;

	[Header("UI")]
	public LoadingScreen loadingScreen;
	public MessageModal errorMessageModal;
	public AlertModal alertModal;
	public NotificationModal notificationModal;
	public AchievementModal achievementModal;
	public GameObject textNotForDistribution;

	[Header("Version")]
	[SerializeField]
	public string version;
	[SerializeField]
	public int buildNumber;
	public bool forPublicDistribution;

	[HideInInspector]
	public string setupExitGoesToScene;
	[HideInInspector]
	public bool goToCampaignAfterSetup;

	private static GameManagement instance;

	/// <summary>
	/// Sends an analytics event with the active scene and the local player state. Without
	/// SceneManagement or a local player it reports position 0,0 and lives -1.
	/// </summary>
	private void OnApplicationQuit() {
		Debug.Log("Application Quit");
		HelicopterController player = null;
		SceneManagement sceneManagement = SceneManagement.GetInstance();
		if (sceneManagement != null) {
			player = sceneManagement.localPlayer;
		}
		Analytics.CustomEvent("applicationQuit", new Dictionary<string, object> {
			{ "sceneName", SceneManager.GetActiveScene().name },
			{ "playerX", player == null ? 0 : player.transform.position.x },
			{ "playerY", player == null ? 0 : player.transform.position.y },
			{ "lives", player == null ? -1 : player.lives },
		});
	}

	/// <summary>
	/// Sends the same payload as OnApplicationQuit plus pauseStatus, which Unity passes as true
	/// when pausing and false when resuming.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus) {
		Debug.Log("Application Pause");
		HelicopterController player = null;
		SceneManagement sceneManagement = SceneManagement.GetInstance();
		if (sceneManagement != null) {
			player = sceneManagement.localPlayer;
		}
		Analytics.CustomEvent("applicationPause", new Dictionary<string, object> {
			{ "pauseStatus", pauseStatus },
			{ "sceneName", SceneManager.GetActiveScene().name },
			{ "playerX", player == null ? 0 : player.transform.position.x },
			{ "playerY", player == null ? 0 : player.transform.position.y },
			{ "lives", player == null ? -1 : player.lives },
		});
	}

	private void Awake() {
		// A second copy, from a scene loaded again, is destroyed and goes no further.
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(this.gameObject);
		} else if (instance != this) {
			Destroy(this.gameObject);
			return;
		}
		Debug.Log("Explodey version " + this.version + " (" + this.buildNumber + ")");
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Assert.assert(this.loadingScreen != null, "loadingScreen != null");
		// The error modal is fetched by path under this object's Canvas child, replacing any
		// inspector value. If either child is missing, the chained Find throws a
		// NullReferenceException before the assert.
		this.errorMessageModal = this.transform.Find("Canvas").Find("Message Modal - Error").GetComponent<MessageModal>();
		Assert.assert(this.errorMessageModal != null, "errorMessageModal != null");

		this.savedData = SavedData.Load();

		if (this.forPublicDistribution) {
			this.textNotForDistribution.SetActive(false);
		} else {
			this.textNotForDistribution.SetActive(true);
			SRDebug.Init();
		}

		// Logs an error whenever FastestTimeSender.apiURL differs from the production value
		// compared here.
		if (FastestTimeSender.apiURL != "https://api.game.example") {
			Debug.LogError("BE AWARE - API URL not set appropriately for production");
		}

		if (!this.forPublicDistribution) {
			this.RunChecks();
		}
	}

	/// <summary>
	/// Logs one error per extra occurrence of an order value: orders 1, 2, 2, 2 log two errors,
	/// both for order 2. Ids are not checked.
	/// </summary>
	private void RunChecksOnOrder(Info[] infos) {
		HashSet<int> alreadyFoundOrders = new HashSet<int>();
		foreach (Info info in infos) {
			if (alreadyFoundOrders.Contains(info.order)) {
				Debug.LogError("Found order " + info.order + " twice for info with id=" + info.id + " and name=" + info.name);
			} else {
				alreadyFoundOrders.Add(info.order);
			}
		}
	}

	private void RunChecks() {
		this.RunChecksOnOrder(this.blasterInfos);
		this.RunChecksOnOrder(this.rocketInfos);
		this.RunChecksOnOrder(this.bombInfos);
		this.RunChecksOnOrder(this.shipInfos);
		this.RunChecksOnOrder(this.hatInfos);
	}

	/// <summary>
	/// Reaches the component through the object named "Game Management" rather than the static
	/// instance, so it works even before Awake has run.
	/// </summary>
	public static void SetForDistributionOrNot(bool forPublicDistribution) {
		GameManagement gameManagement = GameObject.Find("Game Management").GetComponent<GameManagement>();
		gameManagement.forPublicDistribution = forPublicDistribution;
	}

	public static GameManagement GetInstance() {
		return instance;
	}

	/// <summary>
	/// Keeps at most the first 10 characters, saves, and returns the stored value. A 14-character
	/// name comes back as its first 10.
	/// </summary>
	public string SetName(string name) {
		name = name.Substring(0, Mathf.Min(name.Length, 10));

		this.savedData.name = name;
		this.savedData.Save();
		return name;
	}

	public string GetName() {
		return this.savedData.name;
	}

	public void SetAvatar(string avatarResourceName) {
		// Calling path is responsible for ensuring this is in allowable range
		this.savedData.chosenAvatarResourceName = avatarResourceName;
		this.savedData.Save();
	}

	public string GetAvatarResourceName() {
		return this.savedData.chosenAvatarResourceName;
	}

	/// <summary>
	/// Linear search in which the first entry with a matching id wins and no match gives null.
	/// </summary>
	public HatInfo GetHatInfo(int hatID) {
		foreach (HatInfo hatInfo in this.hatInfos) {
			if (hatInfo.id == hatID) {
				return hatInfo;
			}
		}
		return null;
	}

	public GameObject GetHatPrefab(int hatID) {
		HatInfo hatInfo = this.GetHatInfo(hatID);
		if (hatInfo != null) {
			return hatInfo.prefab;
		}
		return null;
	}

	public CigarInfo GetCigarInfo(int cigarID) {
		foreach (CigarInfo cigarInfo in this.cigarInfos) {
			if (cigarInfo.cigarID == cigarID) {
				return cigarInfo;
			}
		}

		return null;
	}

	public GameObject GetHelicopterBodyPrefab(int helicopterBodyID) {
		foreach (ShipInfo shipInfo in this.shipInfos) {
			if (shipInfo.id == helicopterBodyID) {
				return shipInfo.bodyPrefab.gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// The multiplayer list is searched first, so a name present in both lists resolves to its
	/// multiplayer entry. It returns null when neither list has the name.
	/// </summary>
	public SceneInfo SceneNameToSceneInfo(string sceneName) {
		foreach (SceneInfo sceneInfo in multiplayerSceneInfos) {
			if (sceneInfo.sceneName == sceneName) {
				return sceneInfo;
			}
		}

		foreach (SceneInfo sceneInfo in singleplayerSceneInfos) {
			if (sceneInfo.sceneName == sceneName) {
				return sceneInfo;
			}
		}

		return null;
	}

	public SceneInfo GetCurrentSceneInfo() {
		string currentSceneName = SceneManager.GetActiveScene().name;
		return this.SceneNameToSceneInfo(currentSceneName);
	}

	/// <summary>
	/// An id of -1 returns null at once, as in the blaster, rocket and bomb lookups below;
	/// otherwise the first matching id wins.
	/// </summary>
	public ShipInfo GetShipInfo(int shipID) {
		if (shipID == -1) {
			return null;
		}
		foreach (ShipInfo info in this.shipInfos) {
			if (info.id == shipID) {
				return info;
			}
		}
		return null;
	}

	public BlasterInfo GetBlasterInfo(int blasterID) {
		if (blasterID == -1) {
			return null;
		}
		foreach (BlasterInfo info in this.blasterInfos) {
			if (info.id == blasterID) {
				return info;
			}
		}
		return null;
	}

	public RocketInfo GetRocketInfo(int rocketID) {
		if (rocketID == -1) {
			return null;
		}
		foreach (RocketInfo info in this.rocketInfos) {
			if (info.id == rocketID) {
				return info;
			}
		}
		return null;
	}

	public BombInfo GetBombInfo(int bombID) {
		if (bombID == -1) {
			return null;
		}
		foreach (BombInfo info in this.bombInfos) {
			if (info.id == bombID) {
				return info;
			}
		}
		return null;
	}

	public void ShowLoadingScreenFor(string sceneName) {
		DialogManager.GetInstance().OnEndDialog();
		this.loadingScreen.gameObject.SetActive(true);
		this.loadingScreen.Init(sceneName);
	}

	public void ShowQuickLoadingScreen() {
		DialogManager.GetInstance().OnEndDialog();
		this.loadingScreen.gameObject.SetActive(true);
		this.loadingScreen.Init();
	}

	public void HideLoadingScreen() {
		this.loadingScreen.gameObject.SetActive(false);
	}

	/// <summary>
	/// Both error paths hide the loading screen before showing the modal. ShowError offers an Ok
	/// button and ShowFatalError a Quit button.
	/// </summary>
	public void ShowError(string error, string title = "ERROR") {
		Debug.LogError("[User] " + error);
		this.loadingScreen.gameObject.SetActive(false);
		this.errorMessageModal.Show(title, error, MessageModal.ButtonMode.Ok);
	}

	public void ShowFatalError(string error, string title = "ERROR") {
		Debug.LogError("[User Fatal] " + error);
		this.loadingScreen.gameObject.SetActive(false);
		this.errorMessageModal.Show(title, error, MessageModal.ButtonMode.Quit);
	}

	public void HideError() {
		this.errorMessageModal.Hide();
	}

	public void ShowAlert(string title, string body, float hideAfterTime = 0) {
		this.alertModal.Show(title, body, hideAfterTime);
	}

	public void HideAlert() {
		this.alertModal.Hide();
	}

	public void ShowNotification(string title, float hideAfterTime) {
		this.notificationModal.Show(title, hideAfterTime);
	}

	public void ShowAchievementModal(string body, AchievementModal.OnButtonTapped onButtonTappedDelegate, float hideAfterTime = -1, string buttonText = null, bool includeBackground = false) {
		this.achievementModal.Show(body, onButtonTappedDelegate, hideAfterTime, buttonText, includeBackground);
	}

	public void HideAchievementModal() {
		this.achievementModal.Hide();
	}

	/// <summary>
	/// A scene with no entry in the map is unlocked, and so is one whose requirement is empty.
	/// Otherwise it unlocks once it has been started or its required scene is completed. Example:
	/// if B requires A, B opens when A is completed, and a started B stays open regardless of A.
	/// </summary>
	public bool IsSceneUnlocked(string sceneName) {
		if (!this.sceneToSceneCompletionRequired.ContainsKey(sceneName)) {
			// Not in requirement list, so must be unlocked automatically
			return true;
		}
		string sceneCompletionNameRequired = this.sceneToSceneCompletionRequired[sceneName];
		if (sceneCompletionNameRequired == string.Empty) {
			return true;
		}
		bool previousSceneCompleted = savedData.GetSceneCompleted(sceneCompletionNameRequired);
		bool thisSceneStarted = savedData.GetSceneStarted(sceneName);
		return thisSceneStarted ? true : previousSceneCompleted;
	}

	/// <summary>
	/// Returns the hats that are common and not yet in savedData.hatIDsUnlocked, in catalog order.
	/// </summary>
	public List<HatInfo> GetRemainingCommonHats() {
		List<HatInfo> remainingCommonHats = new List<HatInfo>();
		foreach (HatInfo hatInfo in this.hatInfos) {
			if (this.savedData.hatIDsUnlocked.Contains(hatInfo.id)) {
				continue;
			}
			if (!hatInfo.isCommon) {
				continue;
			}
			remainingCommonHats.Add(hatInfo);
		}
		return remainingCommonHats;
	}

	/// <summary>
	/// Holds the hat picked by the last successful GiveCommonHat, so OnEquipHat, run later from the
	/// modal's Equip button, knows which hat to equip.
	/// </summary>
	private HatInfo foundHat;
	/// <summary>
	/// Picks uniformly from the remaining common hats; Random.Range with int bounds excludes the
	/// upper one, so 3 hats give index 0 to 2. It returns -1 when none remain. With
	/// doSaveAndShowModal false the unlock stays in memory unsaved and nothing is shown.
	/// </summary>
	public int GiveCommonHat(bool doSaveAndShowModal = true) {
		List<HatInfo> remainingCommonHats = this.GetRemainingCommonHats();
		if (remainingCommonHats.Count == 0) {
			if (doSaveAndShowModal) {
				this.ShowAchievementModal("You achieved hatness, but already own all the hats! Thank you!", null, 5f);
			}
			return -1;
		}
		this.foundHat = remainingCommonHats[UnityEngine.Random.Range(0, remainingCommonHats.Count)];
		this.savedData.hatIDsUnlocked.AddLast(this.foundHat.id);
		if (doSaveAndShowModal) {
			this.savedData.Save();
			this.ShowAchievementModal("You found a hat! The " + this.foundHat.name + ". Use it wisely.", new AchievementModal.OnButtonTapped(this.OnEquipHat), 0, "Equip");
		}
		return this.foundHat.id;
	}

	/// <summary>
	/// Saves the found hat as chosen and puts it on the local player. This needs a prior
	/// GiveCommonHat and a SceneManagement with a local player.
	/// </summary>
	public void OnEquipHat() {
		Assert.assert(this.foundHat != null, "foundHat != null");
		this.savedData.chosenHatID = this.foundHat.id;
		this.savedData.Save();
		SceneManagement.GetInstance().localPlayer.PutOnHat(this.foundHat);
	}

	/// <summary>
	/// Follows the unlock chain from "COII Tutorial", taking at each step the first map entry whose
	/// required scene is the current one. It advances only while IsSceneUnlocked holds, for at most
	/// 100 steps. Example: with Tutorial unlocking A and A unlocking B, where A is unlocked and B
	/// locked, it returns A's SceneInfo.
	/// </summary>
	public SceneInfo GetFarthestCompletedScene() {
		SceneInfo currentSceneInfo = GameManagement.GetInstance().GetCurrentSceneInfo();
		string sceneName = "COII Tutorial";
		for (int i = 0; i < 100; i++) {
			string nextSceneName = null;
			foreach (KeyValuePair<string, string> entry in GameManagement.GetInstance().sceneToSceneCompletionRequired) {
				string sceneToUnlock = entry.Key;
				string sceneToBeCompleted = entry.Value;
				if (sceneToBeCompleted == sceneName) {
					nextSceneName = sceneToUnlock;
					break;
				}
			}
			if (nextSceneName == null) {
				// Found the end
				break;
			}
			if (!this.IsSceneUnlocked(nextSceneName)) {
				break;
			}
			sceneName = nextSceneName;
		}
		if (sceneName == null) {
			return null;
		}
		return this.SceneNameToSceneInfo(sceneName);
	}

	/// <summary>
	/// Returns the scene whose requirement is the current scene, taking the first such entry. It
	/// returns null when the current scene is in neither catalog or nothing depends on it.
	/// </summary>
	public SceneInfo GetNextSceneInfo() {
		SceneInfo currentSceneInfo = GameManagement.GetInstance().GetCurrentSceneInfo();
		if (currentSceneInfo == null) {
			return null;
		}
		string sceneNameToUnlock = null;
		foreach (KeyValuePair<string, string> entry in GameManagement.GetInstance().sceneToSceneCompletionRequired) {
			string sceneToUnlock = entry.Key;
			string sceneToBeCompleted = entry.Value;
			if (sceneToBeCompleted == currentSceneInfo.sceneName) {
				sceneNameToUnlock = sceneToUnlock;
				break;
			}
		}
		if (sceneNameToUnlock == null) {
			return null;
		}
		return this.SceneNameToSceneInfo(sceneNameToUnlock);
	}

	/// <summary>
	/// Writes a fresh SavedData(0) to storage, then replaces the in-memory copy with a separate new
	/// SavedData(0).
	/// </summary>
	public void ClearSavedData() {
		this.savedData.Save(new SavedData(0));
		this.savedData = new SavedData(0);
	}
}
