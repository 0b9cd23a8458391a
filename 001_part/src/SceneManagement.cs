using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using EZCameraShake;

/// <summary>
/// Per-scene hub on the "Scene Management" object: the local player and the teams, which camera
/// is showing, pause and control suspension, the stars of this scene, the post-mission modals, and
/// leaving or restarting the mission.
/// </summary>
public class SceneManagement : MonoBehaviour {
	private static SceneManagement instance;

	[HideInInspector]
	public HelicopterController localPlayer;
	public List<Team> teams = new List<Team>();

	public Camera mainCamera;

	public bool disableUnseenEntities;
	public bool permanentlyHideMiniMapEntriesForInitiallyHiddenEntities;

	public UISinglePlayerCampaignPostMissionModal singlePlayerPostMissionModal;
	public UIMultiplayerPostPostMissionModal multiplayerPostMissionModal;

	[HideInInspector]
	public float sceneStartTime;
	[HideInInspector]
	public HashSet<string> starsAchievedAtBeginning = new HashSet<string>();
	[HideInInspector]
	public bool controlsSuspended;

	// Every camera ShowCamera has switched, so showing one can switch the others off.
	private List<Camera> managedCameras = new List<Camera>();

	private bool gameOver;
	private float gameOverTime;

	// Play statistics of the local player for the generic stars.
	private int hpLost;
	private int bulletsShot;
	private int sniperKills;

	void Awake() {
		instance = this;
		// A new scene always starts unpaused, whatever the last one left behind.
		Time.timeScale = 1f;
		this.sceneStartTime = Time.time;

		// Without the persistent multiplayer object the scene was opened directly, so the game
		// starts from the beginning instead.
		if (!GameObject.Find("Multiplayer Management")) {
			Debug.Log("Loading game entry");
			SceneManager.LoadScene("Game Pre Entry");
			return;
		}

		if (this.mainCamera == null) {
			this.mainCamera = Camera.main;
		}
		if (this.mainCamera != null) {
			this.managedCameras.Add(this.mainCamera);
		}

		// Kept so the post-mission screen can tell the stars earned in this mission from the old
		// ones.
		if (GameManagement.GetInstance().GetCurrentSceneInfo() != null) {
			SceneSavedData sceneSavedData = GameManagement.GetInstance().savedData.GetOrAddSceneSavedData();
			if (sceneSavedData.starKeysAchieved != null) {
				this.starsAchievedAtBeginning = new HashSet<string>(sceneSavedData.starKeysAchieved);
			}
		}
	}

	void Start() {
		// Starting a campaign level is what keeps it unlocked in the level selection.
		if (MultiplayerManagement.GetInstance().IsSinglePlayerMode() && GameManagement.GetInstance().GetCurrentSceneInfo() != null) {
			GameManagement.GetInstance().savedData.SetSceneStarted();
		}
	}

	public static SceneManagement GetInstance() {
		return instance;
	}

	/// <summary>
	/// Swaps every "Standard" material in the scene to the cheap mobile shader.
	/// </summary>
	public static void InitializeShadersToMobileOnes() {
		Shader mobileShader = Shader.Find("Mobile/Diffuse");
		foreach (Renderer renderer in FindObjectsOfType<Renderer>()) {
			foreach (Material material in renderer.materials) {
				if (material.shader != null && material.shader.name == "Standard") {
					material.shader = mobileShader;
				}
			}
		}
	}

	/////////////////
	///////////////// CAMERAS
	/////////////////

	public void ShowCamera(Camera cameraToShow) {
		if (!this.managedCameras.Contains(cameraToShow)) {
			this.managedCameras.Add(cameraToShow);
		}
		foreach (Camera camera in this.managedCameras) {
			if (camera != null) {
				camera.enabled = (camera == cameraToShow);
			}
		}
	}

	public Camera GetMainCamera() {
		return this.mainCamera;
	}

	/// <summary>
	/// The follow and the shaker may sit on the camera or on the rig that carries it.
	/// </summary>
	public SimpleFollow GetMainCameraSimpleFollow() {
		return this.mainCamera.GetComponentInParent<SimpleFollow>();
	}

	public CameraShaker GetMainCameraShaker() {
		return this.mainCamera.GetComponentInParent<CameraShaker>();
	}

	/// <summary>
	/// The player is beamed down: the view cuts to the main camera, the ship's spawn particles
	/// play, and a moment later the player's own.
	/// </summary>
	public void TransitionFromSpaceShipToMainCamera() {
		this.ShowCamera(this.mainCamera);
		if (SpaceShipController.GetInstance() != null) {
			SpaceShipController.GetInstance().ShowSpawnParticles();
		}
		this.StartCoroutine(this._ShowPlayerSpawnParticlesSoon());
	}

	IEnumerator _ShowPlayerSpawnParticlesSoon() {
		yield return new WaitForSeconds(0.1f);
		if (this.localPlayer != null) {
			this.localPlayer.CmdShowSpawnParticles();
		}
	}

	public void TransitionFromMainCameraToSpaceShip(Camera spaceShipCamera) {
		this.ShowCamera(spaceShipCamera);
	}

	/////////////////
	///////////////// PAUSE AND CONTROLS
	/////////////////

	public void PauseGamePlay() {
		Debug.Log("Gameplay paused");
		Time.timeScale = 0f;
	}

	public void ResumeGamePlay() {
		Debug.Log("Gameplay resumed");
		Time.timeScale = 1f;
	}

	/// <summary>
	/// The local player stops and ignores its input until ResumeControls.
	/// </summary>
	public void SuspendControls() {
		this.controlsSuspended = true;
		if (this.localPlayer != null) {
			this.localPlayer.Move(Vector2.zero);
		}
	}

	public void ResumeControls() {
		this.controlsSuspended = false;
	}

	/////////////////
	///////////////// LEAVING THE MISSION
	/////////////////

	/// <summary>
	/// Without an override a campaign mission goes back to the level selection and a multiplayer
	/// one to the game entry; an override is the next mission, started as a new offline match.
	/// </summary>
	public void ExitMission(string sceneOverride = null) {
		Debug.Log("Exit mission" + (sceneOverride != null ? " to " + sceneOverride : string.Empty));
		Time.timeScale = 1f;
		bool singlePlayer = MultiplayerManagement.GetInstance().IsSinglePlayerMode();
		this.StopMatch();

		if (sceneOverride != null) {
			GameManagement.GetInstance().ShowLoadingScreenFor(sceneOverride);
			MultiplayerManagement.GetInstance().StartOfflineMatch(sceneOverride);
			return;
		}

		GameManagement.GetInstance().ShowQuickLoadingScreen();
		SceneManager.LoadScene(singlePlayer ? "Campaign Level Selection" : "Game Entry");
	}

	/// <summary>
	/// The caller sets GameManagement.setupExitGoesToScene, where Setup returns to when done.
	/// </summary>
	public void ExitToSetup() {
		Time.timeScale = 1f;
		this.StopMatch();
		GameManagement.GetInstance().ShowQuickLoadingScreen();
		SceneManager.LoadScene("Setup");
	}

	public void RestartLevel() {
		string sceneName = SceneManager.GetActiveScene().name;
		Debug.Log("Restart level " + sceneName);
		Time.timeScale = 1f;
		this.StopMatch();
		GameManagement.GetInstance().ShowLoadingScreenFor(sceneName);
		MultiplayerManagement.GetInstance().StartOfflineMatch(sceneName);
	}

	void StopMatch() {
		if (NetworkServer.active) {
			MultiplayerManagement.GetInstance().StopHost();
		} else if (NetworkClient.active) {
			MultiplayerManagement.GetInstance().StopClient();
		}
	}

	/////////////////
	///////////////// STARS
	/////////////////

	public void RecordStarAchieved(string starKey) {
		GameManagement.GetInstance().savedData.AddStarKeyAchieved(starKey);
	}

	public bool IsStarAchieved(string starKey) {
		return GameManagement.GetInstance().savedData.IsStarKeyAchieved(starKey);
	}

	/// <summary>
	/// Every win earns "win"; the mission's stats go to the log.
	/// </summary>
	public void GiveGenericStarsOnWin() {
		Debug.Log("Mission stats: hp lost " + this.hpLost + ", shots " + this.bulletsShot + ", sniper kills " + this.sniperKills);
		this.RecordStarAchieved("win");
	}

	public void LocalPlayerLostHP(int hp) {
		this.hpLost += hp;
	}

	public void LocalPlayerShotBullet(BlasterInfo blasterInfo) {
		this.bulletsShot++;
	}

	public void LocalPlayerKilledEnemyWithSniperRifle() {
		this.sniperKills++;
	}

	/////////////////
	///////////////// GAME OVER
	/////////////////

	/// <summary>
	/// Called on the server and again on every client; the first call stops the clock and the
	/// controls.
	/// </summary>
	public void SetGameOver() {
		if (this.gameOver) {
			return;
		}
		this.gameOver = true;
		this.gameOverTime = Time.time;
		this.SuspendControls();
	}

	public void ShowWinModal(int winningTeam, List<ShipInfo> shipInfosUnlocked, List<BlasterInfo> blasterInfosUnlocked, List<RocketInfo> rocketInfosUnlocked, List<BombInfo> bombInfosUnlocked) {
		if (!MultiplayerManagement.GetInstance().IsSinglePlayerMode()) {
			this.ShowMultiplayerModal(winningTeam);
			return;
		}

		float timeTaken = this.gameOverTime - this.sceneStartTime;
		// Recorded before the modal opens, so its best time already includes this run.
		if (GameManagement.GetInstance().GetCurrentSceneInfo() != null) {
			GameManagement.GetInstance().savedData.SetSceneCompleted(timeTaken);
		}
		this.singlePlayerPostMissionModal.gameObject.SetActive(true);
		this.singlePlayerPostMissionModal.Init(true, timeTaken, shipInfosUnlocked, blasterInfosUnlocked, rocketInfosUnlocked, bombInfosUnlocked);
	}

	public void ShowLoseModal(int winningTeam) {
		if (!MultiplayerManagement.GetInstance().IsSinglePlayerMode()) {
			this.ShowMultiplayerModal(winningTeam);
			return;
		}

		this.singlePlayerPostMissionModal.gameObject.SetActive(true);
		this.singlePlayerPostMissionModal.Init(false, this.gameOverTime - this.sceneStartTime, null, null, null, null);
	}

	void ShowMultiplayerModal(int winningTeam) {
		int myTeam = this.localPlayer != null ? this.localPlayer.entityStats.team : 0;
		this.multiplayerPostMissionModal.gameObject.SetActive(true);
		this.multiplayerPostMissionModal.Init(myTeam, winningTeam, NetworkServer.active, NetworkClient.active);
	}

	/////////////////
	///////////////// TEAMS
	/////////////////

	public Team GetTeamByTeamID(int teamID) {
		foreach (Team team in this.teams) {
			if (team.teamID == teamID) {
				return team;
			}
		}
		return null;
	}

	public void SetAllTeamsToCheckpointNumber(int checkpointNumber) {
		foreach (Team team in this.teams) {
			team.currentCheckpoint = checkpointNumber;
		}
	}

	/////////////////
	///////////////// DEBUG OPTIONS
	/////////////////

	public void SROptionsTurnOnGodMode() {
		this.localPlayer.entityStats.setInvulnerable(true);
	}

	public void SROptionsCollisionDetectionOff() {
		foreach (Collider collider in this.localPlayer.GetComponentsInChildren<Collider>()) {
			collider.enabled = false;
		}
	}

	public void SROptionsCollisionDetectionOn() {
		foreach (Collider collider in this.localPlayer.GetComponentsInChildren<Collider>()) {
			collider.enabled = true;
		}
	}
}
