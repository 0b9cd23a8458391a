using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class LevelEarthTests : GameTest {
	static void Send(string message) {
		GamePlayManagement.GetInstance().SendMessage(message);
	}

	// J58: Earth 1, the big button found (paused) and pushed, the win with its speed-run star.
	[Fact]
	public void Level1_ButtonFoundAndPushed_WinsFastWithSpeedRun() {
		LevelKit.Start<EarthLevel1Management>(BootGame(), "Earth Level 1", "EarthLevel1Script", null, "speedRun");
		LevelKit.Tap();
		Send("OnFoundBigButton");
		Assert.Equal("buttonFound", LevelKit.Showing());
		Assert.Equal(0f, Time.timeScale);
		LevelKit.Tap();
		Assert.Equal(1f, Time.timeScale);
		Send("OnBigButtonPushed");
		EngineHost.RunFor(1.1f);
		Assert.Equal("buttonPushed", LevelKit.Showing());
		LevelKit.Tap();
		Send("OnWin");
		Assert.True(LevelKit.Won());
		Assert.True(GameManagement.GetInstance().savedData.IsStarKeyAchieved("speedRun"));
		Assert.Equal("The button did it. Back to the ship!", LevelKit.LastLine());
		Assert.True(LevelKit.RetryAndLoseAllLives());
	}

	// J59: Earth 2, the ATM found (paused), carried off and beamed up.
	[Fact]
	public void Level2_AtmFoundAndCarried_Wins() {
		EarthLevel2Management level = LevelKit.Start<EarthLevel2Management>(BootGame(), "Earth Level 2", "EarthLevel2Script", LevelKit.Inspector);
		LevelKit.Tap();
		Send("OnFoundATM");
		Assert.Equal("atmFound", LevelKit.Showing());
		Assert.Equal(0f, Time.timeScale);
		LevelKit.Tap();
		Assert.Equal(1f, Time.timeScale);
		HelicopterController player = SceneManagement.GetInstance().localPlayer;
		player.carriedEntity = level.atm;
		Send("OnWin");
		EngineHost.RunFor(1.1f);
		Assert.True(level.atm == null && !player.IsCarryingEntity());
		Assert.True(LevelKit.Won());
		Assert.Equal("onWin", LevelKit.Showing());
		Assert.True(LevelKit.RetryAndLoseAllLives());
	}

	static BaseControl Base(int team) {
		GameObject go = BootScenes.Make("Base " + team, null, false);
		BaseControl baseControl = go.AddComponent<BaseControl>();
		baseControl.team = team;
		Transform forceField = BootScenes.Make("Force Field", go.transform).transform;
		BootScenes.Make("Force Field Mesh Front", forceField);
		BootScenes.Make("Force Field Mesh Back", forceField);
		BootScenes.Make("Smoke", go.transform);
		BootScenes.Add<EntityDetection>("Spawn Limiter", go.transform);
		BootScenes.Make("SpawnTransform", go.transform);
		LevelKit.Inspector(baseControl);
		go.SetActive(true);
		GameObject.Find("Scene Management").GetComponent<SceneManagement>().GetTeamByTeamID(team).baseControl = baseControl;
		return baseControl;
	}

	// J60: Earth 3, the surface tutorial, then the base battle against the enemy helicopter, won
	// by bombing their base, lost when their nuke truck reaches ours (after skipping the intro).
	[Fact]
	public void Level3_TutorialThenBaseBattle_WonOrLostThroughTheBases() {
		GameManagement gm = BootGame();
		GameObject enemyHeli = LevelKit.Heli("Enemy Heli");
		enemyHeli.AddComponent<npc_HeliController>();
		EarthLevel3Controller level = LevelKit.Start<EarthLevel3Controller>(gm, "Earth Level 3", "EarthLevel3Script", level => {
			level.gameObject.AddComponent<TwoWayNukeTruckMultiplayerSceneManagement>().automaticallyJumpToNextLevel = false;
			level.myBaseControl = Base(1);
			level.theirBaseControl = Base(2);
			level.enemyHeliPrefab = enemyHeli;
			level.units = new BaseControl.Units[0];
			LevelKit.Inspector(level);
		});
		Assert.Equal("initialConversation", LevelKit.Showing());
		LevelKit.Tap();
		EngineHost.RunFor(0.3f);
		LevelKit.Tap();
		Assert.True(level.trooperArrow.gameObject.activeSelf);
		for (int i = 0; i < 5; i++) {
			LevelKit.Tap();
		}
		Assert.Equal("surfaceConversation2", LevelKit.Showing());
		LevelKit.Tap();
		Assert.True(level.theirBaseControl.isPlaying && Logged("Spawning Enemy Heli"));
		EngineHost.RunFor(2f);
		for (int i = 0; i < 3; i++) {
			level.theirBaseControl.OnBombed();
		}
		EngineHost.RunFor(5.5f);
		Assert.True(LevelKit.Won());

		LevelKit.Retry();
		level = Object.FindObjectOfType<EarthLevel3Controller>();
		level.OnBigSkipTapped();
		Assert.True(level.myBaseControl.isPlaying);
		level.myBaseControl.OnEnemyNukeTruckArrived();
		EngineHost.RunFor(5.5f);
		Assert.True(Logged("You lost!"));
	}

	// J61: Earth 4, the super tank's title card, the tractor-beam hint after 90 s, the finity stone.
	[Fact]
	public void Level4_SuperTankIntroHintAndFinityStone_Wins() {
		EarthLevel4Management level = LevelKit.Start<EarthLevel4Management>(BootGame(), "Earth Level 4", "Earth4Script", LevelKit.Inspector);
		Assert.False(StandardHeliControlHUDController.GetInstance().rocketButton.activeSelf);
		LevelKit.Tap();
		LevelKit.Tap();
		Assert.Equal(level.cameraTargetHint, SceneManagement.GetInstance().GetMainCameraSimpleFollow().objectToFollow);
		EngineHost.RunFor(4.5f);
		Assert.True(Logged("Super tank playing") && level.titleCard.alpha == 0f);
		EngineHost.RunFor(90f);
		Assert.Equal("hint", LevelKit.Showing());
		LevelKit.Tap();
		level.supertank.SendMessage("OnHealthExhausted");
		EngineHost.RunFor(1.1f);
		Assert.Equal("finityStone", LevelKit.Showing());
		LevelKit.Tap();
		Assert.True(LevelKit.Won());
		Assert.True(LevelKit.RetryAndLoseAllLives());
	}
}
