/*
 * Drives the COII campaign levels, the tutorial, the prototype level and the debug level through
 * their scripted conversations, one xUnit test per level. Each test starts a scene with Play,
 * moves the dialogue on with Next, fires the level's messages with Send and advances time with
 * EngineHost. It then checks the conversation id from Showing, cameras and arrows, time scale, HUD
 * text and the logs. Most tests end with RetryAndLoseAllLives, so one scene is checked for both a
 * win and a loss, and the calls follow the order the script plays its conversations in.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class LevelCOIITests : LevelTest {
	// J53: the tutorial's steps from flying to the win, each reported to Analytics.
	[Fact]
	public void Tutorial_RunsEveryStepToTheWin_AndLosesOnLives() {
		// The tutorial instance is kept so its station arrow and camera can be checked later.
		COIITutorial tutorial = Play<COIITutorial>("COII Tutorial", FillReferences);
		Assert.Equal("initialConversation", Showing());
		// Four Next calls step past the opening lines; the turn button is expected only after
		// them.
		Next(); Next(); Next(); Next();
		Assert.True(StandardHeliControlHUDController.GetInstance().turnButton.activeSelf);
		// The press is checked only after a frame has run, hence the Step before the next
		// assertion.
		ControlFreak2.CF2Input.SetButton("Turn", true);
		EngineHost.Step();
		Assert.Equal("showBlasters", Showing());
		ControlFreak2.CF2Input.SetButton("Vertical2", true);
		EngineHost.Step();
		// After the vertical input no conversation is showing, so Showing returns null.
		Assert.Null(Showing());
		// The room messages are sent in the order the tutorial moves through its rooms.
		foreach (string step in new[] { "OnRocketRoomEntered", "OnBombRoomEnabled", "OnBombRoomFinished", "OnEngineerRoomEntered" }) {
			Send(step);
		}
		// Giving the local player a carried entity named Engineer and running a frame must turn on
		// the engineer station arrow checked next.
		SceneManagement.GetInstance().localPlayer.carriedEntity = BootScenes.Make("Engineer");
		EngineHost.Step();
		Assert.True(tutorial.engineerStationArrow.gameObject.activeSelf);
		foreach (string step in new[] { "OnKeyRoomEnabled", "OnKeyPickedUp", "OnLock1Unlocked", "OnDumbBotKilled", "OnGreenKeyPutInPlace", "OnLock2Unlocked", "OnCheckpointEngaged", "OnButtonSeen", "OnButtonPushed" }) {
			Send(step);
		}
		// Just over a second must pass before the buttonPushed conversation is expected.
		EngineHost.RunFor(1.1f);
		Assert.Equal("buttonPushed", Showing());
		Send("OnWin");
		Assert.Equal("win", Showing());
		Assert.True(tutorial.hamburgerCamera.enabled);
		Next();
		AssertWon();
		Assert.True(Logged("tutorial_start") && Logged("tutorial_complete"));
		// Fifteen tutorial steps are expected in the log, indexes 0 to 14, each its own Analytics
		// line with its step_index.
		Assert.All(Enumerable.Range(0, 15), step => Assert.Contains("[Analytics] tutorial_step step_index=" + step, EngineHost.logs));
		RetryAndLoseAllLives();
	}

	// J54: COII level 1 from the ship to the base controls' destruction; a lost run ends lost.
	[Fact]
	public void Level1_RunsFromShipToWin_AndLosesOnLives() {
		Play<COIILevel1Management>("COII Level 1");
		Assert.Equal("initialConversation", Showing());
		// The opening is seen through the ship camera; one Next hands the view to the scene's main
		// camera.
		Assert.True(SpaceShipController.GetInstance().camera.enabled);
		Next();
		Assert.True(SceneManagement.GetInstance().mainCamera.enabled);
		Send("OnPowerGeneratorDestroyed");
		Assert.Equal("powerGeneratorDestroyed", Showing());
		Send("OnBaseControlsDestroyed");
		// One second runs after the base controls fall, before the win is checked.
		EngineHost.RunFor(1f);
		AssertWon();
		Assert.Equal("Base controls destroyed. Well flown!", LastLine());
		RetryAndLoseAllLives();
		// Behind the result modal, the script's own conversation for a loss follows the level's.
		Assert.Equal("onLoseOverModal", Showing());
		// Every loss conversation the level asks for must exist: no "not found in script" line may
		// be logged.
		Assert.False(Logged("not found in script"));
	}

	// J55: COII level 2, the vent hint, Dr Goat found (paused), the laser arrows, the goat beamed up.
	[Fact]
	public void Level2_RunsFromGoatAndLasersToWin_AndLosesOnLives() {
		COIILevel2Management level = Play<COIILevel2Management>("COII Level 2", FillReferences);
		Next();
		Send("OnShowVentHint");
		Assert.Equal("hintAboutSecretArea", Showing());
		Send("OnGoatFound");
		// The goat conversation pauses the game with a time scale of 0, and closing it with Next
		// sets it back to 1.
		Assert.Equal(0f, Time.timeScale);
		Next();
		Assert.Equal(1f, Time.timeScale);
		Send("OnShowLaserTutorialStep1");
		Assert.True(level.laserTutorialArrowStep1a.gameObject.activeSelf && level.laserTutorialArrowStep1b.gameObject.activeSelf);
		Send("OnShowLaserTutorialStep2");
		// Step 2 shows its own arrow and hides arrow 1a.
		Assert.True(level.laserTutorialArrowStep2.gameObject.activeSelf && !level.laserTutorialArrowStep1a.gameObject.activeSelf);
		Send("OnLaserPathCompleted");
		Assert.Null(Showing());
		Send("OnWin");
		EngineHost.RunFor(1.1f);
		// Comparing drGoat with null uses Unity's overloaded equality, so a destroyed object
		// counts as null.
		Assert.True(level.drGoat == null);
		AssertWon();
		Assert.Equal("Well flown!", LastLine());
		RetryAndLoseAllLives();
	}

	// J56: COII level 3, the 90 s escape with its speed-run stars; the timer running out blows the player up.
	[Fact]
	public void Level3_EscapesInTimeForStars_OrIsBlownUp() {
		// The two escape stars named here, together with speedRun, are all expected to be achieved
		// after the fast win.
		Play<COIILevel3Management>("COII Level 3", FillReferences, stars: new[] { "escapeSpeedRun", "escapeSuperSpeedRun" });
		Next();
		Send("OnComputerFound");
		Assert.Equal("computerFound", Showing());
		Send("OnComputerDestroyed");
		// The escape timer starts at 1:30 (90 s); after 20.5 s it reads 1:09, since 90 − 20.5 =
		// 69.5 s and the display drops the half second: 69 s is 1:09.
		Assert.Equal("1:30", StandardHeliControlHUDController.GetInstance().timeText.text);
		EngineHost.RunFor(20.5f);
		Assert.Equal("1:09", StandardHeliControlHUDController.GetInstance().timeText.text);
		Send("OnWin");
		EngineHost.RunFor(1.1f);
		Assert.Equal("onWin", Showing());
		Next();
		AssertWon();
		Assert.True(new[] { "speedRun", "escapeSpeedRun", "escapeSuperSpeedRun" }.All(GameManagement.GetInstance().savedData.IsStarKeyAchieved));

		// The same scene is restarted for the loss case, and half a second passes before the
		// computer is destroyed again.
		SceneManagement.GetInstance().RestartLevel();
		EngineHost.RunFor(0.5f);
		Send("OnComputerDestroyed");
		// 95 s runs past the 90 s countdown, in smaller 0.05 s steps.
		EngineHost.RunFor(95f, 0.05f);
		Assert.True(Logged("You lost!") && SceneManagement.GetInstance().controlsSuspended);
		// The fader's Image alpha of 1 shows the screen fully faded.
		Assert.Equal(1f, ((SpriteFader)SceneManagement.FindObjectOfType(typeof(SpriteFader))).GetComponent<Image>().color.a);
		Assert.Equal("Boom. That was the base, and you with it.", LastLine());
	}

	// J57: COII level 4, the cave boss's death shows the finity stone, whose story ends the level won.
	[Fact]
	public void Level4_FinityStoneCutsceneWins_AndLosesOnLives() {
		COIILevel4Management level = Play<COIILevel4Management>("COII Level 4", FillReferences);
		Next();
		// The stone cutscene is called directly on the level's finity stone.
		level.finityStone.DoShowStoneCutscene();
		Assert.Equal("finityStone", Showing());
		Next();
		AssertWon();
		RetryAndLoseAllLives();
	}

	// J74: the prototype level opens with its quick dialog and shows the second after the generator falls.
	[Fact]
	public void PrototypeLevel_PlaysQuickDialogs() {
		// conversation2 is set inside the setup lambda and read after Play, so it is declared
		// outside it.
		GameObject conversation2 = null;
		CharacterQuickDialogManager conversation1 = null;
		Play<Level1Management>("Level 1", level => {
			// Objects are made inactive, filled, then switched on, so their components have every
			// reference when they wake.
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
		// After two seconds conversation 1 must be active with its whole line in the dialog box.
		EngineHost.RunFor(2f);
		Assert.True(conversation1.gameObject.activeSelf);
		Assert.Equal("Find the power generator.", conversation1.dialogBoxTyper.GetComponent<Text>().text);
		GamePlayManagement.GetInstance().SendMessage("OnPowerGeneratorDestroyed");
		Assert.True(conversation2.activeSelf);
	}

	// J75: the debug level wipes every earned star, then its trigger wins with the debug stars.
	[Fact]
	public void DebugLevel_WipesStars_ThenTriggerWins() {
		Play<DebugLevelSceneController>("Debug Level", level => {
			// A star for another level is saved during setup so the test can check that the debug
			// level wipes it.
			GameManagement.GetInstance().savedData.AddStarKeyAchieved("win", true, "COII Level 1");
		}, stars: new[] { "allEnemiesDestroyed", "allEnemiesDestroyed2", "allEnemiesDestroyed3" });
		GameManagement gm = GameManagement.GetInstance();
		Assert.False(gm.savedData.IsStarKeyAchieved("COII Level 1", "win"));
		Assert.True(gm.savedData.IsStarKeyAchieved("allEnemiesDestroyed"));
		// The trigger is expected to log "MOO" and end the level won, with the third debug star
		// earned.
		Send("OnPlayerTriggered");
		Assert.True(Logged("MOO"));
		AssertWon();
		Assert.True(gm.savedData.IsStarKeyAchieved("allEnemiesDestroyed3"));
	}
}
