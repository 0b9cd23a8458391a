using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// A level scene as it holds its objects: main camera, space ship, HUD, "Scene Management" (two
/// teams with a spawn each, the post-mission modal) and "GamePlayManagement" with the level
/// component, which `fill` sets up while inactive. Start runs it as an offline match.
/// </summary>
static class LevelKit {
	public static T Start<T>(GameManagement gm, string sceneName, string script, Action<T> fill = null, params string[] starKeys) where T : Component {
		SceneInfo info = new SceneInfo {
			sceneName = sceneName, scriptResourceName = script, stars = starKeys.Append("win").Select(key => new StarInfo { key = key, description = key }).ToArray(),
			unlockShipIDsOnCompletion = new int[0], unlockBlasterIDsOnCompletion = new int[0], unlockRocketIDsOnCompletion = new int[0], unlockBombIDsOnCompletion = new int[0],
		};
		// The player chose Normal at the campaign setup, where every star counts.
		gm.savedData.gameDifficulty = SavedData.GameDifficulty.Normal;
		gm.singleplayerSceneInfos = gm.singleplayerSceneInfos.Where(other => other.sceneName != sceneName).Append(info).ToArray();
		GameObject player = Heli("Player");
		gm.defaultHelicopterPrefab = player.GetComponent<HelicopterController>();
		T level = null;
		EngineHost.RegisterScene(sceneName, () => level = Build(fill));
		MultiplayerManagement.GetInstance().StartOfflineMatch(sceneName);
		WaitForPlayer();
		return level;
	}

	/// <summary>A helicopter prefab: rigidbody, stats, and a body with hat and cigar places.</summary>
	public static GameObject Heli(string name) {
		GameObject prefab = BootScenes.Prefab<HelicopterController>(name, heli => {
			heli.gameObject.AddComponent<Rigidbody>();
			heli.gameObject.AddComponent<EntityStats>();
			heli.respawnDelay = 0.1f;
			HelicopterBody body = BootScenes.Add<HelicopterBody>("Body", heli.transform);
			body.hatTransform = BootScenes.Make("Hat", body.transform).transform;
			body.cigarTransform = BootScenes.Make("Cigar", body.transform).transform;
		});
		prefab.SetActive(true);
		return prefab;
	}

	static void WaitForPlayer() {
		Assert.True(EngineHost.RunUntil(() => SceneManagement.GetInstance() != null && SceneManagement.GetInstance().localPlayer != null, 2f));
		EngineHost.Step();
	}

	static T Build<T>(Action<T> fill) where T : Component {
		GameObject camera = BootScenes.Make("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<SimpleFollow>();
		GameObject ship = BootScenes.Make("Space Ship", null, false);
		ship.AddComponent<SpaceShipController>().camera = BootScenes.Add<Camera>("Ship Camera", ship.transform);
		ship.SetActive(true);

		GameObject hudObject = BootScenes.Make("HUD", null, false);
		StandardHeliControlHUDController hud = hudObject.AddComponent<StandardHeliControlHUDController>();
		hud.timeText = BootScenes.Add<Text>("Time", hudObject.transform);
		hud.leftScoreText = BootScenes.Add<Text>("Left Score", hudObject.transform);
		hud.rightScoreText = BootScenes.Add<Text>("Right Score", hudObject.transform);
		hud.bombButton = BootScenes.Make("Bomb", hudObject.transform);
		hud.rocketButton = BootScenes.Make("Rocket", hudObject.transform);
		hud.shootDirectionControls = BootScenes.Make("Aim", hudObject.transform);
		hud.entityReleaseButton = BootScenes.Make("Release", hudObject.transform);
		hud.turnButton = BootScenes.Make("Turn", hudObject.transform);
		hudObject.SetActive(true);

		GameObject sceneObject = BootScenes.Make("Scene Management", null, false);
		SceneManagement scene = sceneObject.AddComponent<SceneManagement>();
		for (int teamID = 1; teamID <= 2; teamID++) {
			Spawn spawn = BootScenes.Make("Spawn " + teamID, sceneObject.transform, false).AddComponent<Spawn>();
			spawn.colorGrade = BootScenes.Add<ColorGrade>("Grade", spawn.transform);
			spawn.transform.position = new Vector3((teamID - 1) * 200f, 0f, 0f);
			spawn.gameObject.SetActive(true);
			scene.teams.Add(new Team { teamID = teamID, checkpointNumberToSpawnGroup = new[] { new PlayerGroupSpawn { playerSpawns = new[] { spawn } } } });
		}
		scene.singlePlayerPostMissionModal = Modal(sceneObject.transform);
		sceneObject.SetActive(true);

		GameObject gamePlay = BootScenes.Make("GamePlayManagement", null, false);
		gamePlay.AddComponent<GamePlayManagement>();
		T level = gamePlay.AddComponent<T>();
		fill?.Invoke(level);
		gamePlay.SetActive(true);
		return level;
	}

	static UISinglePlayerCampaignPostMissionModal Modal(Transform parent) {
		GameObject modalObject = BootScenes.Make("Post Mission Modal", parent, false);
		UISinglePlayerCampaignPostMissionModal modal = modalObject.AddComponent<UISinglePlayerCampaignPostMissionModal>();
		Transform t = modalObject.transform;
		UIStarRow row = BootScenes.Add<UIStarRow>("Star Row", t);
		row.descriptionText = BootScenes.Add<TextMeshProUGUI>("Description", row.transform);
		row.achievedStar = BootScenes.Make("Star", row.transform);
		modal.starRowUIs = new[] { row };
		modal.centralScoreUI = BootScenes.Add<TextMeshProUGUI>("Score", t);
		modal.goalUI = BootScenes.Add<TextMeshProUGUI>("Goal", t);
		modal.missionAccomplishedTextUI = BootScenes.Add<TextMeshProUGUI>("Title", t);
		modal.timeTakenUI = BootScenes.Add<TextMeshProUGUI>("Time", t);
		modal.failedQuitButton = ModalButton("Failed Quit", t);
		modal.failedRetryButton = ModalButton("Failed Retry", t);
		modal.successQuitButton = ModalButton("Success Quit", t);
		modal.successNextButton = ModalButton("Success Next", t);
		modal.casualDifficultyNoteTextUI = BootScenes.Add<Text>("Casual Note", t);
		modal.nextMissionAnnotation = BootScenes.Add<Text>("Next Mission", t);
		modal.rateBox = BootScenes.Add<PaperPlaneTools.AlertUnityUIAdapter>("Rate Box", t);
		modal.postMissionShipUnlock = BootScenes.Add<PostMissionShipUnlock>("Ship Unlock", t);
		modal.postMissionSymbolUnlocks = new PostMissionSymbolUnlock[0];
		return modal;
	}

	static Button ModalButton(string name, Transform parent) {
		Button button = BootScenes.Add<Button>(name, parent);
		BootScenes.Add<TextMeshProUGUI>("Text", button.transform);
		return button;
	}

	/// <summary>
	/// Gives every unset inspector object of a level (arrows, throbs, cameras, lights, props) a
	/// scene object of its own; a Mover gets two waypoints, a SpriteFader an Image.
	/// </summary>
	public static void Inspector(Component level) {
		foreach (FieldInfo field in level.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			bool isComponent = typeof(Component).IsAssignableFrom(field.FieldType);
			if (field.GetValue(level) as UnityEngine.Object != null || !(isComponent || field.FieldType == typeof(GameObject))) {
				continue;
			}
			GameObject go = BootScenes.Make(field.Name, null, false);
			if (field.FieldType == typeof(Mover) || field.FieldType == typeof(npc_SuperTank)) {
				go.AddComponent<Mover>().waypoints = new[] { BootScenes.Make(field.Name + " 0").transform, BootScenes.Make(field.Name + " 1").transform };
			}
			if (field.FieldType == typeof(SpriteFader)) {
				go.AddComponent<Image>();
			}
			field.SetValue(level, field.FieldType == typeof(Transform) ? go.transform : isComponent ? go.GetComponent(field.FieldType) ?? go.AddComponent(field.FieldType) : go);
			go.SetActive(true);
		}
	}

	/// <summary>The player taps Next once: a one-line conversation ends.</summary>
	public static void Tap() {
		DialogManager.GetInstance().OnNextDialogRequested();
	}

	public static string Showing() {
		object conversation = typeof(DialogManager).GetField("conversation", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(DialogManager.GetInstance());
		return conversation == null ? null : ((DialogManager.Conversation)conversation).conversationID;
	}

	public static string LastLine() {
		return DialogManager.GetInstance().quickDialogUI.dialogText.text;
	}

	public static bool Won() {
		return EngineHost.logs.Contains("You win!") && GameManagement.GetInstance().savedData.IsStarKeyAchieved("win")
			&& SceneManagement.GetInstance().singlePlayerPostMissionModal.successQuitButton.gameObject.activeSelf;
	}

	public static void Retry() {
		SceneManagement.GetInstance().RestartLevel();
		WaitForPlayer();
	}

	/// <summary>The level is played again (Retry) and the player loses every life: it ends lost.</summary>
	public static bool RetryAndLoseAllLives() {
		Retry();
		HelicopterController player = SceneManagement.GetInstance().localPlayer;
		for (int i = 0; i < 6 && !EngineHost.logs.Contains("You lost!"); i++) {
			player.entityStats.ServerInstantKill();
			EngineHost.RunFor(0.5f);
		}
		return EngineHost.logs.Contains("You lost!") && SceneManagement.GetInstance().singlePlayerPostMissionModal.failedRetryButton.gameObject.activeSelf;
	}
}

public class LevelCOIITests : GameTest {
	static void Send(string message) {
		GamePlayManagement.GetInstance().SendMessage(message);
	}

	// J53: the tutorial's steps from flying to the win, each reported to Analytics.
	[Fact]
	public void Tutorial_RunsEveryStepToTheWin_AndLosesOnLives() {
		COIITutorial tutorial = LevelKit.Start<COIITutorial>(BootGame(), "COII Tutorial", "COIITutorialScript", LevelKit.Inspector);
		Assert.Equal("initialConversation", LevelKit.Showing());
		LevelKit.Tap(); LevelKit.Tap(); LevelKit.Tap(); LevelKit.Tap();
		Assert.True(StandardHeliControlHUDController.GetInstance().turnButton.activeSelf);
		ControlFreak2.CF2Input.SetButton("Turn", true);
		EngineHost.Step();
		Assert.Equal("showBlasters", LevelKit.Showing());
		ControlFreak2.CF2Input.SetButton("Vertical2", true);
		EngineHost.Step();
		Assert.Null(LevelKit.Showing());
		foreach (string step in new[] { "OnRocketRoomEntered", "OnBombRoomEnabled", "OnBombRoomFinished", "OnEngineerRoomEntered" }) {
			Send(step);
		}
		SceneManagement.GetInstance().localPlayer.carriedEntity = BootScenes.Make("Engineer");
		EngineHost.Step();
		Assert.True(tutorial.engineerStationArrow.gameObject.activeSelf);
		foreach (string step in new[] { "OnKeyRoomEnabled", "OnKeyPickedUp", "OnLock1Unlocked", "OnDumbBotKilled", "OnGreenKeyPutInPlace", "OnLock2Unlocked", "OnCheckpointEngaged", "OnButtonSeen", "OnButtonPushed" }) {
			Send(step);
		}
		EngineHost.RunFor(1.1f);
		Assert.Equal("buttonPushed", LevelKit.Showing());
		Send("OnWin");
		Assert.Equal("win", LevelKit.Showing());
		Assert.True(tutorial.hamburgerCamera.enabled);
		LevelKit.Tap();
		Assert.True(LevelKit.Won());
		Assert.True(Logged("tutorial_start") && Logged("tutorial_complete"));
		Assert.All(Enumerable.Range(0, 15), step => Assert.Contains("[Analytics] tutorial_step step_index=" + step, EngineHost.logs));
		Assert.True(LevelKit.RetryAndLoseAllLives());
	}

	// J54: COII level 1 from the ship to the base controls' destruction; a lost run ends lost.
	[Fact]
	public void Level1_RunsFromShipToWin_AndLosesOnLives() {
		LevelKit.Start<COIILevel1Management>(BootGame(), "COII Level 1", "COIILevel1Script");
		Assert.Equal("initialConversation", LevelKit.Showing());
		Assert.True(SpaceShipController.GetInstance().camera.enabled);
		LevelKit.Tap();
		Assert.True(SceneManagement.GetInstance().mainCamera.enabled);
		Send("OnPowerGeneratorDestroyed");
		Assert.Equal("powerGeneratorDestroyed", LevelKit.Showing());
		Send("OnBaseControlsDestroyed");
		EngineHost.RunFor(1f);
		Assert.True(LevelKit.Won());
		Assert.Equal("Base controls destroyed. Well flown!", LevelKit.LastLine());
		Assert.True(LevelKit.RetryAndLoseAllLives());
		Assert.Equal("We lost you out there.", LevelKit.LastLine());
	}

	// J55: COII level 2, the vent hint, Dr Goat found (paused), the laser arrows, the goat beamed up.
	[Fact]
	public void Level2_RunsFromGoatAndLasersToWin_AndLosesOnLives() {
		COIILevel2Management level = LevelKit.Start<COIILevel2Management>(BootGame(), "COII Level 2", "COIILevel2Script", LevelKit.Inspector);
		LevelKit.Tap();
		Send("OnShowVentHint");
		Assert.Equal("hintAboutSecretArea", LevelKit.Showing());
		Send("OnGoatFound");
		Assert.Equal(0f, Time.timeScale);
		LevelKit.Tap();
		Assert.Equal(1f, Time.timeScale);
		Send("OnShowLaserTutorialStep1");
		Assert.True(level.laserTutorialArrowStep1a.gameObject.activeSelf && level.laserTutorialArrowStep1b.gameObject.activeSelf);
		Send("OnShowLaserTutorialStep2");
		Assert.True(level.laserTutorialArrowStep2.gameObject.activeSelf && !level.laserTutorialArrowStep1a.gameObject.activeSelf);
		Send("OnLaserPathCompleted");
		Assert.Null(LevelKit.Showing());
		Send("OnWin");
		EngineHost.RunFor(1.1f);
		Assert.True(level.drGoat == null);
		Assert.True(LevelKit.Won());
		Assert.Equal("Dr Goat is safe aboard. Mission accomplished!", LevelKit.LastLine());
		Assert.True(LevelKit.RetryAndLoseAllLives());
	}

	// J56: COII level 3, the 90 s escape with its speed-run stars; the timer running out blows the player up.
	[Fact]
	public void Level3_EscapesInTimeForStars_OrIsBlownUp() {
		LevelKit.Start<COIILevel3Management>(BootGame(), "COII Level 3", "COIILevel3Script", LevelKit.Inspector, "speedRun", "escapeSpeedRun", "escapeSuperSpeedRun");
		LevelKit.Tap();
		Send("OnComputerFound");
		Assert.Equal("computerFound", LevelKit.Showing());
		Send("OnComputerDestroyed");
		Assert.Equal("1:30", StandardHeliControlHUDController.GetInstance().timeText.text);
		EngineHost.RunFor(20.5f);
		Assert.Equal("1:09", StandardHeliControlHUDController.GetInstance().timeText.text);
		Send("OnWin");
		EngineHost.RunFor(1.1f);
		Assert.Equal("onWin", LevelKit.Showing());
		LevelKit.Tap();
		Assert.True(LevelKit.Won());
		Assert.True(new[] { "speedRun", "escapeSpeedRun", "escapeSuperSpeedRun" }.All(GameManagement.GetInstance().savedData.IsStarKeyAchieved));

		SceneManagement.GetInstance().RestartLevel();
		EngineHost.RunFor(0.5f);
		Send("OnComputerDestroyed");
		EngineHost.RunFor(95f, 0.05f);
		Assert.True(Logged("You lost!") && SceneManagement.GetInstance().controlsSuspended);
		Assert.Equal(1f, ((SpriteFader)SceneManagement.FindObjectOfType(typeof(SpriteFader))).GetComponent<Image>().color.a);
		Assert.Equal("Boom. That was the base, and you with it.", LevelKit.LastLine());
	}

	// J57: COII level 4, the cave boss's death shows the finity stone, whose story ends the level won.
	[Fact]
	public void Level4_FinityStoneCutsceneWins_AndLosesOnLives() {
		COIILevel4Management level = LevelKit.Start<COIILevel4Management>(BootGame(), "COII Level 4", "COIILevel4Script", LevelKit.Inspector);
		LevelKit.Tap();
		level.finityStone.DoShowStoneCutscene();
		Assert.Equal("finityStone", LevelKit.Showing());
		LevelKit.Tap();
		Assert.True(LevelKit.Won());
		Assert.True(LevelKit.RetryAndLoseAllLives());
	}

	// J74: the prototype level opens with its quick dialog and shows the second after the generator falls.
	[Fact]
	public void PrototypeLevel_PlaysQuickDialogs() {
		GameObject conversation2 = null;
		CharacterQuickDialogManager conversation1 = null;
		LevelKit.Start<Level1Management>(BootGame(), "Level 1", null, level => {
			conversation1 = BootScenes.Make("Conversation 1", null, false).AddComponent<CharacterQuickDialogManager>();
			conversation1.dialogs = new[] { new CharacterQuickDialogManager.Dialog { dialog = "Find the power generator." } };
			conversation1.dialogBoxTyper = BootScenes.Make("Dialog Box").AddComponent<Text>().gameObject.AddComponent<TextTyper>();
			GameObject avatar = BootScenes.Make("Character", null, false);
			avatar.AddComponent<Animator>();
			BootScenes.Add<Image>("Sprite", avatar.transform);
			conversation1.character = avatar.AddComponent<CharacterAvatarController>();
			avatar.SetActive(true);
			level.conversation1 = conversation1;
			level.conversation2 = conversation2 = BootScenes.Make("Conversation 2", null, false);
		});
		EngineHost.RunFor(2f);
		Assert.True(conversation1.gameObject.activeSelf);
		Assert.Equal("Find the power generator.", conversation1.dialogBoxTyper.GetComponent<Text>().text);
		GamePlayManagement.GetInstance().SendMessage("OnPowerGeneratorDestroyed");
		Assert.True(conversation2.activeSelf);
	}

	// J75: the debug level wipes every earned star, then its trigger wins with the debug stars.
	[Fact]
	public void DebugLevel_WipesStars_ThenTriggerWins() {
		GameManagement gm = BootGame();
		LevelKit.Start<DebugLevelSceneController>(gm, "Debug Level", null, level => {
			gm.savedData.AddStarKeyAchieved("win", true, "COII Level 1");
		}, "allEnemiesDestroyed", "allEnemiesDestroyed2", "allEnemiesDestroyed3");
		Assert.False(gm.savedData.IsStarKeyAchieved("COII Level 1", "win"));
		Assert.True(gm.savedData.IsStarKeyAchieved("allEnemiesDestroyed"));
		Send("OnPlayerTriggered");
		Assert.True(Logged("MOO") && LevelKit.Won());
		Assert.True(gm.savedData.IsStarKeyAchieved("allEnemiesDestroyed3"));
	}
}
