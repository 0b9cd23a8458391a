/*
 * Builds a level scene in code and tests play inside it: flying, game over with the campaign and
 * multiplayer result screens, the minimap, camera follow, zoom and blur, the pain indicator,
 * spawns, ground facing, the power meter and the special weapon pickup. Level.Register ties
 * Level.Build to a scene name, so loading that scene through EngineHost constructs the camera,
 * Scene Management with its teams and modals, and the HUD; PlayOffline then starts a match and
 * waits for the local player. Objects are created inactive, wired and then activated so their
 * components see complete references when they start.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using PaperPlaneTools;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// A level as its scene holds it: the main camera with its follow, "Scene Management" (world
/// markers, teams 1 and 2 with a spawn each, GamePlayManagement, both post-mission modals) and the
/// HUD with its minimap. Shared by the scene and multiplayer tests.
/// </summary>
internal static class Level {
	/// <summary>
	/// Each name gets the plain level; the scene is rebuilt on every load, so a reload yields a new
	/// SceneManagement.
	/// </summary>
	public static void Register(params string[] sceneNames) {
		foreach (string sceneName in sceneNames) {
			EngineHost.RegisterScene(sceneName, () => Build());
		}
	}

	/// <summary>
	/// A level whose "Scene Management" object also carries the level's own scripts.
	/// </summary>
	public static void Register(string sceneName, System.Action<GameObject> fill) {
		// The callback receives the Scene Management object and runs on every load of the scene.
		EngineHost.RegisterScene(sceneName, () => Build(fill));
	}

	/// <summary>
	/// Order matters: the camera, then Scene Management built inactive with markers, teams and
	/// modals, then fill, then activation; the HUD comes last.
	/// </summary>
	public static void Build(System.Action<GameObject> fill = null) {
		GameObject camera = BootScenes.Make("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<SimpleFollow>();

		GameObject root = BootScenes.Make("Scene Management", null, false);
		SceneManagement sm = root.AddComponent<SceneManagement>();
		// The side markers bound the upper world at x = -100 and 100 and y = -50; the minimap test
		// relies on x = 150 lying outside.
		BootScenes.Make("Upper World Left Side Marker", root.transform).transform.position = new Vector3(-100, 0, 0);
		BootScenes.Make("Upper World Right Side Marker", root.transform).transform.position = new Vector3(100, 0, 0);
		BootScenes.Make("Upper World Bottom Side Marker", root.transform).transform.position = new Vector3(0, -50, 0);
		// Teams 1 and 2 each get one spawn, at x = 10 and 20, as the only entry of checkpoint 0,
		// so any later checkpoint has no spawn.
		for (int teamID = 1; teamID <= 2; teamID++) {
			Spawn spawn = BootScenes.Make("Spawn " + teamID, root.transform, false).AddComponent<Spawn>();
			// Spawn needs a ColorGrade; without one it logs a failed assert.
			spawn.colorGrade = spawn.gameObject.AddComponent<ColorGrade>();
			spawn.transform.position = new Vector3(teamID * 10, 5, 0);
			spawn.gameObject.SetActive(true);
			// maxTeamSize is 4 for both teams.
			sm.teams.Add(new Team { teamID = teamID, maxTeamSize = 4, checkpointNumberToSpawnGroup = new[] { new PlayerGroupSpawn { playerSpawns = new[] { spawn } } } });
		}
		root.AddComponent<GamePlayManagement>();
		sm.singlePlayerPostMissionModal = CampaignModal(root.transform);
		sm.multiplayerPostMissionModal = MultiplayerModal(root.transform);
		// fill runs while Scene Management is still inactive, so added level scripts and changed
		// teams are in place before any of them start.
		if (fill != null) {
			fill(root);
		}
		root.SetActive(true);

		// The HUD is built inactive and activated only after its texts, buttons and minimap are
		// wired.
		GameObject hud = BootScenes.Make("HUD", null, false);
		StandardHeliControlHUDController controller = hud.AddComponent<StandardHeliControlHUDController>();
		controller.timeText = BootScenes.Add<Text>("Time", hud.transform);
		controller.leftScoreText = BootScenes.Add<Text>("Left Score", hud.transform);
		controller.rightScoreText = BootScenes.Add<Text>("Right Score", hud.transform);
		controller.bombButton = BootScenes.Add<Image>("Bomb", hud.transform).gameObject;
		controller.rocketButton = BootScenes.Add<Image>("Rocket", hud.transform).gameObject;
		controller.shootDirectionControls = BootScenes.Add<Image>("Aim", hud.transform).gameObject;
		controller.entityReleaseButton = BootScenes.Add<Image>("Release", hud.transform).gameObject;
		controller.turnButton = BootScenes.Add<Image>("Turn", hud.transform).gameObject;
		GameObject miniMap = BootScenes.Make("Mini Map", hud.transform, false);
		Transform ground = BootScenes.Make("Ground", miniMap.transform).transform;
		// The ground markers at 0 and 200 are what world x is mapped onto: an entity at x = 0,
		// midway between the side markers, is drawn at 100.
		BootScenes.Add<RectTransform>("Left Marker", ground).position = new Vector3(0, 0, 0);
		BootScenes.Add<RectTransform>("Right Marker", ground).position = new Vector3(200, 0, 0);
		controller.miniMapManagement = miniMap.AddComponent<MiniMapManagement>();
		miniMap.SetActive(true);
		hud.SetActive(true);
	}

	/// <summary>
	/// Wires every reference the campaign result screen reads: three star rows, score, goal and
	/// title texts, four buttons with their labels, the casual note, the rate box, the time, the
	/// next-mission text and the ship and symbol unlock panels.
	/// </summary>
	static UISinglePlayerCampaignPostMissionModal CampaignModal(Transform parent) {
		GameObject go = BootScenes.Make("Campaign Post Mission Modal", parent, false);
		UISinglePlayerCampaignPostMissionModal modal = go.AddComponent<UISinglePlayerCampaignPostMissionModal>();
		modal.starRowUIs = Enumerable.Range(0, 3).Select(i => {
			UIStarRow row = BootScenes.Add<UIStarRow>("Star Row " + i, go.transform);
			row.descriptionText = BootScenes.Add<TextMeshProUGUI>("Description", row.transform);
			row.achievedStar = BootScenes.Make("Star", row.transform);
			return row;
		}).ToArray();
		modal.centralScoreUI = BootScenes.Add<TextMeshProUGUI>("Score", go.transform);
		modal.goalUI = BootScenes.Add<TextMeshProUGUI>("Goal", go.transform);
		modal.missionAccomplishedTextUI = BootScenes.Add<TextMeshProUGUI>("Title", go.transform);
		modal.missionAccomplishedText = "MISSION ACCOMPLISHED";
		modal.missionFailedText = "MISSION FAILED";
		modal.failedQuitButton = Button("Failed Quit", go.transform);
		modal.failedRetryButton = Button("Failed Retry", go.transform);
		modal.successQuitButton = Button("Success Quit", go.transform);
		modal.successNextButton = Button("Success Next", go.transform);
		modal.failedRetryText = "RETRY";
		modal.successNextText = "NEXT";
		modal.casualDifficultyNoteTextUI = BootScenes.Add<Text>("Casual Note", go.transform);
		modal.rateBox = BootScenes.Add<AlertUnityUIAdapter>("Rate Box", go.transform);
		modal.timeTakenUI = BootScenes.Add<TextMeshProUGUI>("Time", go.transform);
		modal.nextMissionAnnotation = BootScenes.Add<Text>("Next Mission", go.transform);
		modal.successLoadoutText = "SETUP";
		modal.postMissionShipUnlock = BootScenes.Add<PostMissionShipUnlock>("Ship Unlock", go.transform);
		modal.postMissionShipUnlock.title = BootScenes.Add<Text>("Title", modal.postMissionShipUnlock.transform);
		modal.postMissionShipUnlock.subtitle = BootScenes.Add<Text>("Subtitle", modal.postMissionShipUnlock.transform);
		modal.postMissionShipUnlock.uiObject3D = BootScenes.Add<UI.ThreeDimensional.UIObject3D>("Preview", modal.postMissionShipUnlock.transform);
		modal.postMissionSymbolUnlocks = Enumerable.Range(0, 3).Select(i => {
			PostMissionSymbolUnlock unlock = BootScenes.Add<PostMissionSymbolUnlock>("Symbol Unlock " + i, go.transform);
			unlock.title = BootScenes.Add<Text>("Title", unlock.transform);
			unlock.subtitle = BootScenes.Add<Text>("Subtitle", unlock.transform);
			unlock.image = BootScenes.Add<Image>("Image", unlock.transform);
			return unlock;
		}).ToArray();
		// Awake runs on first activation, so activating then deactivating initialises the modal
		// while leaving it hidden until game over shows it.
		go.SetActive(true);
		go.SetActive(false);
		return modal;
	}

	/// <summary>
	/// The level list starts hidden; the host's result screen shows it, a client's does not.
	/// </summary>
	static UIMultiplayerPostPostMissionModal MultiplayerModal(Transform parent) {
		GameObject go = BootScenes.Make("Multiplayer Post Mission Modal", parent, false);
		UIMultiplayerPostPostMissionModal modal = go.AddComponent<UIMultiplayerPostPostMissionModal>();
		modal.goalUI = BootScenes.Add<TextMeshProUGUI>("Goal", go.transform);
		modal.missionAccomplishedTextUI = BootScenes.Add<TextMeshProUGUI>("Title", go.transform);
		modal.rightButton = Button("Right", go.transform);
		modal.waitingForMissionText = BootScenes.Add<TextMeshProUGUI>("Waiting", go.transform);
		modal.sceneListController = SceneList(go.transform);
		modal.sceneListController.gameObject.SetActive(false);
		return modal;
	}

	/// <summary>
	/// The list needs a ScrollRect with Viewport and Content for its items; each item is made from
	/// the prefab with image, scene, location, type, players and selection UI.
	/// </summary>
	public static SceneListController SceneList(Transform parent) {
		GameObject go = BootScenes.Make("Scene List", parent, false);
		go.AddComponent<ScrollRect>();
		BootScenes.Make("Content", BootScenes.Make("Viewport", go.transform).transform).AddComponent<RectTransform>();
		SceneListController list = go.AddComponent<SceneListController>();
		list.sceneListItemPrefab = BootScenes.Prefab<SceneListItem>("Scene List Item", item => {
			item.sceneImageUI = BootScenes.Add<Image>("Image", item.transform);
			item.sceneNameUI = BootScenes.Add<Text>("Scene", item.transform);
			item.locationNameUI = BootScenes.Add<Text>("Location", item.transform);
			item.gameTypeUI = BootScenes.Add<Text>("Type", item.transform);
			item.playersUI = BootScenes.Add<Text>("Players", item.transform);
			item.selectionUI = BootScenes.Make("Selection", item.transform);
		});
		go.SetActive(true);
		return list;
	}

	/// <summary>
	/// Every button has a TextMeshProUGUI child named "Text", which tests find by that name to read
	/// its label.
	/// </summary>
	static Button Button(string name, Transform parent) {
		Button button = BootScenes.Add<Button>(name, parent);
		BootScenes.Add<TextMeshProUGUI>("Text", button.transform);
		return button;
	}

	/// <summary>
	/// The game's default helicopter: the controller, its stats and rigidbody, and a body with the
	/// hat and cigar mounts.
	/// </summary>
	public static void GiveDefaultHelicopter(GameManagement gameManagement) {
		// The prefab is built around a Rigidbody, with EntityStats, the body and its mounts added
		// before HelicopterController.
		GameObject prefab = BootScenes.Prefab<Rigidbody>("Helicopter", rigidbody => {
			rigidbody.gameObject.AddComponent<EntityStats>();
			HelicopterBody body = BootScenes.Add<HelicopterBody>("Body", rigidbody.transform);
			body.hatTransform = BootScenes.Make("Hat", body.transform).transform;
			body.cigarTransform = BootScenes.Make("Cigar", body.transform).transform;
			rigidbody.gameObject.AddComponent<HelicopterController>();
		});
		gameManagement.defaultHelicopterPrefab = prefab.GetComponent<HelicopterController>();
	}

	/// <summary>
	/// Starts the scene as an offline match and waits for the local player to be added.
	/// </summary>
	public static HelicopterController PlayOffline(string sceneName) {
		MultiplayerManagement.GetInstance().StartOfflineMatch(sceneName);
		// On timeout the collected log is the failure message.
		Assert.True(EngineHost.RunUntil(() => SceneManagement.GetInstance() != null && SceneManagement.GetInstance().localPlayer != null, 2f), string.Join("\n", EngineHost.logs));
		return SceneManagement.GetInstance().localPlayer;
	}
}

public class SceneManagementTests : GameTest {
	// The local player flies with the stick at maxSpeed and stops while controls are suspended.
	[Fact]
	public void LocalPlayer_FliesWithTheStick_UntilControlsAreSuspended() {
		Level.GiveDefaultHelicopter(BootGame());
		Level.Register("COII Level 1");
		HelicopterController player = Level.PlayOffline("COII Level 1");
		// Full stick to the right; after one step the x velocity equals maxSpeed to three
		// decimals.
		ControlFreak2.CF2Input.SetAxis("Horizontal", 1f);
		EngineHost.Step();
		Assert.Equal(player.maxSpeed, player.GetComponent<Rigidbody>().velocity.x, 3);
		// Suspending controls zeroes the velocity on the next step even with the stick still held.
		SceneManagement.GetInstance().SuspendControls();
		EngineHost.Step();
		Assert.Equal(Vector3.zero, player.GetComponent<Rigidbody>().velocity);
	}

	// J25: a win is latched once; the winner gets "You win!", the stars, the scene's unlocks saved and the win modal.
	[Fact]
	public void GameOver_Win_GivesStarsUnlocksAndWinModal_Once() {
		GameManagement gm = BootGame();
		Level.GiveDefaultHelicopter(gm);
		// Catalogue entry 1 is given ship 1 to unlock, which the win below must save.
		gm.singleplayerSceneInfos[1].unlockShipIDsOnCompletion = new[] { 1 };
		Level.Register("COII Level 1");
		Level.PlayOffline("COII Level 1");

		GamePlayManagement.GetInstance().OnGameOver(1);
		// The second game over is ignored because the first result is latched, so no loss is
		// logged.
		GamePlayManagement.GetInstance().OnGameOver(2);

		Assert.True(Logged("You win!"));
		Assert.False(Logged("You lost!"));
		Assert.True(gm.savedData.IsStarKeyAchieved("COII Level 1", "win"));
		Assert.Contains(1, gm.savedData.shipIDsUnlocked);
		Assert.True(SceneManagement.GetInstance().singlePlayerPostMissionModal.gameObject.activeSelf);
		Assert.Equal("MISSION ACCOMPLISHED", SceneManagement.GetInstance().singlePlayerPostMissionModal.missionAccomplishedTextUI.text);
	}

	// J25: a loss shows the lose modal with Retry, and Retry starts the level again.
	[Fact]
	public void GameOver_Loss_ShowsLoseModal_AndRetryRestarts() {
		GameManagement gm = BootGame();
		Level.GiveDefaultHelicopter(gm);
		Level.Register("COII Level 1");
		Level.PlayOffline("COII Level 1");

		GamePlayManagement.GetInstance().OnGameOver(2);

		UISinglePlayerCampaignPostMissionModal modal = SceneManagement.GetInstance().singlePlayerPostMissionModal;
		Assert.True(Logged("You lost!"));
		Assert.Equal("MISSION FAILED", modal.missionAccomplishedTextUI.text);
		Assert.True(modal.failedRetryButton.gameObject.activeSelf);
		// A loss shows no time, only the scene's best.
		Assert.Equal("Time: --\nBest: " + gm.savedData.GetSceneFastestTimeString("COII Level 1"), modal.timeTakenUI.text);
		SceneManagement before = SceneManagement.GetInstance();
		// Retry reloads the level; a new SceneManagement with a local player shows it restarted.
		modal.OnFailedRetryButtonTapped();
		Assert.True(EngineHost.RunUntil(() => SceneManagement.GetInstance() != before && SceneManagement.GetInstance().localPlayer != null, 2f));
		Assert.Equal("COII Level 1", SceneManager.GetActiveScene().name);
	}

	// J26: the campaign result screen: stars "N of M" with the new star lit later, the time, the
	// next mission's name, the rate box after 3 s once COII Level 2 was won, and Next; after a boss
	// with awards, the unlock panels and Next to Setup.
	[Fact]
	public void CampaignPostMission_ShowsStarsTimeNextMission_AndNextStartsIt() {
		GameManagement gm = BootGame();
		Level.GiveDefaultHelicopter(gm);
		// Entry 2 becomes a boss with ship, blaster and bomb 1 to unlock, and ship 1 gets a
		// preview model for the ship unlock panel.
		SceneInfo boss = gm.singleplayerSceneInfos[2];
		boss.isBossScene = true;
		boss.unlockShipIDsOnCompletion = boss.unlockBlasterIDsOnCompletion = boss.unlockBombIDsOnCompletion = new[] { 1 };
		gm.shipInfos[1].previewPrefab = EngineHost.MakePrefab(BootScenes.Make("Gunship Preview"));
		gm.savedData.AddStarKeyAchieved("win", true, "COII Level 2");
		Level.Register("COII Level 1", "COII Level 2");
		Level.PlayOffline("COII Level 1");
		// One second of play gives the "Time: 1.0" checked below.
		EngineHost.RunFor(1f);

		GamePlayManagement.GetInstance().OnGameOver(1);

		UISinglePlayerCampaignPostMissionModal modal = SceneManagement.GetInstance().singlePlayerPostMissionModal;
		// One of the scene's two stars (win) is gained here, giving "1 of 2"; the unused third row
		// is hidden, and the new star lights only after the delay.
		Assert.Equal("1 of 2", modal.centralScoreUI.text);
		Assert.Equal("Win", modal.starRowUIs[0].descriptionText.text);
		Assert.False(modal.starRowUIs[0].achievedStar.activeSelf);
		Assert.False(modal.starRowUIs[2].gameObject.activeSelf);
		Assert.StartsWith("Time: 1.0", modal.timeTakenUI.text);
		Assert.EndsWith("Best: " + gm.savedData.GetSceneFastestTimeString("COII Level 1"), modal.timeTakenUI.text);
		Assert.Equal("Second Moon\nLevel 2", modal.nextMissionAnnotation.text);
		EngineHost.RunFor(3.1f);
		Assert.True(modal.starRowUIs[0].achievedStar.activeSelf);
		Assert.Equal(1, RateBox.Instance.timesAsked);

		// Next loads the following mission.
		modal.OnSuccessNextButtonTapped();
		EngineHost.RunFor(0.5f);
		Assert.Equal("COII Level 2", SceneManager.GetActiveScene().name);

		Assert.True(EngineHost.RunUntil(() => SceneManagement.GetInstance().localPlayer != null, 2f));
		// Winning the boss scene shows the unlock panels and turns Next into Setup, whose exit is
		// set to return to campaign level selection.
		GamePlayManagement.GetInstance().OnGameOver(1);
		modal = SceneManagement.GetInstance().singlePlayerPostMissionModal;
		Assert.Equal("NEW SHIP!", modal.postMissionShipUnlock.title.text);
		// Only active symbol panels are read; with two symbol unlocks the third panel stays
		// hidden.
		Assert.Equal(new[] { "NEW BLASTER!", "NEW BOMB!" }, modal.postMissionSymbolUnlocks.Where(u => u.gameObject.activeSelf).Select(u => u.title.text));
		Assert.Equal("SETUP", modal.successNextButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text);
		modal.OnSuccessNextButtonTapped();
		EngineHost.RunFor(0.5f);
		Assert.Equal("Setup", SceneManager.GetActiveScene().name);
		Assert.Equal("Campaign Level Selection", gm.setupExitGoesToScene);
	}

	// J27: the multiplayer result screen: the host gets "NEXT MISSION" and the level list, a client
	// waits; the exit button leaves the match for the entry screen.
	[Fact]
	public void MultiplayerPostMission_HostChoosesNext_ClientWaits_ExitLeavesMatch() {
		GameManagement gm = BootGame();
		Level.GiveDefaultHelicopter(gm);
		Level.Register("Multiplayer Level - Bomb Delivery");
		BootScenes.Register(true);
		MultiplayerManagement.GetInstance().StartHostLAN("Multiplayer Level - Bomb Delivery", "Host");
		Assert.True(EngineHost.RunUntil(() => SceneManagement.GetInstance() != null && SceneManagement.GetInstance().localPlayer != null, 2f));

		// Team 2 winning is a loss for the host, yet the host still gets NEXT MISSION and the
		// level list.
		GamePlayManagement.GetInstance().OnGameOver(2);
		UIMultiplayerPostPostMissionModal modal = SceneManagement.GetInstance().multiplayerPostMissionModal;
		Assert.True(modal.gameObject.activeSelf);
		Assert.Equal("MISSION FAILED", modal.missionAccomplishedTextUI.text);
		Assert.Equal("Multiplayer Level - Bomb Delivery - Red team conquered", modal.goalUI.text);
		Assert.Equal("NEXT MISSION", modal.rightButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text);
		Assert.True(modal.sceneListController.gameObject.activeSelf);
		Assert.False(modal.waitingForMissionText.gameObject.activeSelf);

		// Re-initialising with these arguments shows the client view: a win with no right button
		// and the waiting text.
		modal.Init(1, 1, false, true);
		Assert.Equal("MISSION ACCOMPLISHED", modal.missionAccomplishedTextUI.text);
		Assert.False(modal.rightButton.gameObject.activeSelf);
		Assert.True(modal.waitingForMissionText.gameObject.activeSelf);

		// Exiting stops the server and returns to Game Entry.
		BootScenes.Make("Exit Modal").AddComponent<ExitMissionModalManagement>().OnExitMission();
		EngineHost.RunFor(0.5f);
		Assert.Equal("Game Entry", SceneManager.GetActiveScene().name);
		Assert.False(UnityEngine.Networking.NetworkServer.active);
	}

	// J36: an entity gets its team's marker on the minimap, placed by x, hidden and shown, kept
	// hidden for a timed hide, and dropped when it leaves the upper world.
	[Fact]
	public void MiniMap_PlacesTeamMarker_HidesShows_AndChecksRange() {
		BootGame();
		Level.Build();
		// Marker prefabs are indexed by team, so team 1's sits at index 1 and index 0 stays null.
		GameObject entryPrefab = BootScenes.Prefab<MiniMapEntry>("Green Marker", entry => { });
		GameObject entity = BootScenes.Make("Tank", null, false);
		entity.AddComponent<EntityStats>().team = 1;
		MiniMapEntity miniMapEntity = entity.AddComponent<MiniMapEntity>();
		miniMapEntity.perTeamMiniMapEntryPrefab = new MiniMapEntry[] { null, entryPrefab.GetComponent<MiniMapEntry>() };
		entity.SetActive(true);
		EngineHost.Step();

		MiniMapManagement miniMap = StandardHeliControlHUDController.GetInstance().miniMapManagement;
		MiniMapEntry marker = miniMap.GetComponentInChildren<MiniMapEntry>();
		Assert.Same(miniMapEntity, marker.trackedEntity);
		// The entity sits at x = 0, so its marker is drawn at 100.
		Assert.Equal(100f, marker.transform.position.x, 3);
		miniMapEntity.Hide();
		Assert.False(marker.gameObject.activeSelf);
		// A timed hide of 1 s overrides Show until it runs out.
		miniMapEntity.HideOnMiniMapFor(1f);
		miniMapEntity.Show();
		Assert.False(marker.gameObject.activeSelf);
		EngineHost.RunFor(1.1f);
		miniMapEntity.Show();
		Assert.True(marker.gameObject.activeSelf);

		// At x = 150 the entity is past the right side marker at 100, so within 0.5 s its marker
		// is dropped.
		entity.transform.position = new Vector3(150, 0, 0);
		EngineHost.RunFor(0.5f);
		Assert.False(marker.gameObject.activeSelf);
	}

	// J39: the camera follows (easing, snapping when far), zooms in, the blur ramps up, and pain
	// shows three particles at the screen edge towards the hit.
	[Fact]
	public void CameraFollowZoomBlur_AndPainIndicator() {
		GameObject target = BootScenes.Make("Target");
		GameObject cameraObject = BootScenes.Make("Camera", null, false);
		SimpleFollow follow = cameraObject.AddComponent<SimpleFollow>();
		follow.offset = new Vector3(0, 0, -20);
		follow.speed = 10;
		cameraObject.AddComponent<UnityStandardAssets.ImageEffects.BlurOptimized>();
		cameraObject.AddComponent<BlurControl>().initiallyBlur = true;
		cameraObject.SetActive(true);
		EngineHost.Step();
		// FollowObject places the camera at target plus offset at once, without easing.
		follow.FollowObject(target);
		Assert.Equal(new Vector3(0, 0, -20), cameraObject.transform.position);
		target.transform.position = new Vector3(5, 0, 0);
		// With the target 5 units away one 0.1 s step reaches x = 1, while a target 100 units away
		// makes the camera snap straight there.
		EngineHost.Step(0.1f);
		Assert.Equal(1f, cameraObject.transform.position.x, 3);
		target.transform.position = new Vector3(100, 0, 0);
		EngineHost.Step(0.1f);
		Assert.Equal(100f, cameraObject.transform.position.x, 3);
		// After ZoomIn(0.5f, 0.5f) and 4 s the offset z has gone from -20 to -10 and the blur has
		// ramped up to 2.35.
		follow.ZoomIn(0.5f, 0.5f);
		EngineHost.RunFor(4f);
		Assert.Equal(-10f, follow.offset.z, 3);
		Assert.False(follow.IsNormalZoom());
		Assert.Equal(2.35f, cameraObject.GetComponent<UnityStandardAssets.ImageEffects.BlurOptimized>().blurSize, 3);

		GameObject canvas = BootScenes.Make("Pain Canvas", null, false);
		// An 800 × 600 canvas, so its half sizes are 400 and 300.
		canvas.AddComponent<RectTransform>().sizeDelta = new Vector2(800, 600);
		UIPainController pain = canvas.AddComponent<UIPainController>();
		pain.painIndicator = BootScenes.Make("Pain", canvas.transform).AddComponent<ParticleSystem>();
		pain.painIndicator.gameObject.AddComponent<RectTransform>();
		canvas.SetActive(true);
		// Worked example: direction (0.5, -1) scaled by the half sizes 400 and 300 gives (200,
		// -300), on the bottom edge.
		pain.ShowPainAtDirection(new Vector3(0.5f, -1f, 0));
		EngineHost.RunFor(0.5f);
		Assert.Equal(3, pain.painIndicator.particleCount);
		Assert.Equal(new Vector2(200, -300), ((RectTransform)pain.painIndicator.transform).anchoredPosition);
	}

	// J45: a random spawn of the team's checkpoint (none out of range), the ground's facing for a
	// team (reversed for listed types), the power meter's bars, and a failed assert logged.
	[Fact]
	public void SmallData_SpawnGroundPowerMeterAssert() {
		BootGame();
		Level.Build();
		Team team = SceneManagement.GetInstance().GetTeamByTeamID(2);
		// Team 2's only spawn belongs to checkpoint 0; checkpoint 1 has none, so null comes back.
		Assert.Equal("Spawn 2", team.GetARandomSpawn().name);
		team.currentCheckpoint = 1;
		Assert.Null(team.GetARandomSpawn());

		Ground ground = BootScenes.Make("Ground").AddComponent<Ground>();
		// Facings are listed per team index: team 1 gets 270, team 5 lies past the array and gets
		// 90, and a Rigidbody, a listed type, reverses team 1 to 90.
		ground.perTeamPreferredYDirection = new[] { 90, 270, 90 };
		ground.typesToForceReverse = new[] { "Rigidbody" };
		GameObject walker = BootScenes.Make("Walker");
		Assert.Equal(270, ground.GetPreferredYDirection(walker, 1));
		Assert.Equal(90, ground.GetPreferredYDirection(walker, 5));
		walker.AddComponent<Rigidbody>();
		Assert.Equal(90, ground.GetPreferredYDirection(walker, 1));

		PowerMeter meter = BootScenes.Make("Meter").AddComponent<PowerMeter>();
		meter.bars = Enumerable.Range(0, 3).Select(i => BootScenes.Add<Image>("Bar", meter.transform)).ToArray();
		// Two of three bars light white and the last stays gray.
		meter.SetAmount(2);
		Assert.Equal(new[] { Color.white, Color.white, Color.gray }, meter.bars.Select(bar => bar.color));

		// A Spawn with no ColorGrade logs a failed assert naming the object and the condition.
		BootScenes.Make("Spawn Without Grade").AddComponent<Spawn>();
		Assert.True(Logged("[Error] Spawn Without Grade: colorGrade != null"));
	}

	// J45: the special weapon pickup: only the host's player takes it; the star is recorded and the
	// scene's hat is given once; later it is hidden.
	[Fact]
	public void SpecialWeaponPickup_RecordsStar_GivesOneHatPerScene() {
		GameManagement gm = BootGame();
		Level.GiveDefaultHelicopter(gm);
		// Normal difficulty, so the pickup star is not dropped as it would be on Casual.
		gm.savedData.gameDifficulty = SavedData.GameDifficulty.Normal;
		// Catalogue entry 1 gets a single pickup star.
		gm.singleplayerSceneInfos[1].stars = new[] { new StarInfo { key = "pickedUpSpecialWeapon", description = "Find the special weapon" } };
		Level.Register("COII Level 1");
		HelicopterController player = Level.PlayOffline("COII Level 1");
		GameObject pickup = BootScenes.Make("Special Weapon", null, false);
		pickup.AddComponent<SpecialWeaponPickup>();
		pickup.SetActive(true);
		EngineHost.Step();
		// The hat count is taken before the pickup to prove exactly one hat is added.
		int hats = gm.savedData.hatIDsUnlocked.Count;

		// The trigger is sent as a message, with a new collider on the local player as the
		// entering object.
		pickup.SendMessage("OnTriggerEnter", player.gameObject.AddComponent<BoxCollider>());
		EngineHost.Step();

		Assert.True(gm.savedData.IsStarKeyAchieved("COII Level 1", "pickedUpSpecialWeapon"));
		Assert.True(gm.savedData.scenesWhereAHatWasFound.ContainsKey("COII Level 1"));
		Assert.Equal(hats + 1, gm.savedData.hatIDsUnlocked.Count);
		// The pickup destroys itself; a destroyed object compares equal to null through the
		// engine's == operator.
		Assert.True(pickup == null);
		// A second pickup in a scene that already gave its hat deactivates itself once it starts.
		GameObject again = BootScenes.Make("Special Weapon", null, false);
		again.AddComponent<SpecialWeaponPickup>();
		again.SetActive(true);
		EngineHost.Step();
		Assert.False(again.activeSelf);
	}
}
