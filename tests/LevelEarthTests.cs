using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class LevelEarthTests : LevelTest {
	// J58: Earth 1, the big button found (paused) and pushed, the win with its speed-run star.
	[Fact]
	public void Level1_ButtonFoundAndPushed_WinsFastWithSpeedRun() {
		Play<EarthLevel1Management>("Earth Level 1");
		Next();
		Send("OnFoundBigButton");
		Assert.Equal("buttonFound", Showing());
		Assert.Equal(0f, Time.timeScale);
		Next();
		Assert.Equal(1f, Time.timeScale);
		Send("OnBigButtonPushed");
		EngineHost.RunFor(1.1f);
		Assert.Equal("buttonPushed", Showing());
		Next();
		Send("OnWin");
		AssertWon();
		Assert.True(GameManagement.GetInstance().savedData.IsStarKeyAchieved("speedRun"));
		Assert.Equal("Well flown!", LastLine());
		RetryAndLoseAllLives();
	}

	// J59: Earth 2, the ATM found (paused), carried off and beamed up.
	[Fact]
	public void Level2_AtmFoundAndCarried_Wins() {
		EarthLevel2Management level = Play<EarthLevel2Management>("Earth Level 2", FillReferences);
		Next();
		Send("OnFoundATM");
		Assert.Equal("atmFound", Showing());
		Assert.Equal(0f, Time.timeScale);
		Next();
		Assert.Equal(1f, Time.timeScale);
		HelicopterController player = SceneManagement.GetInstance().localPlayer;
		player.carriedEntity = level.atm;
		Send("OnWin");
		EngineHost.RunFor(1.1f);
		Assert.True(level.atm == null && !player.IsCarryingEntity());
		AssertWon();
		Assert.Equal("onWin", Showing());
		RetryAndLoseAllLives();
	}

	// J60: Earth 3, the surface tutorial, then the base battle against the enemy helicopter, won
	// by bombing their base, lost when their nuke truck reaches ours (after skipping the intro).
	[Fact]
	public void Level3_TutorialThenBaseBattle_WonOrLostThroughTheBases() {
		GameObject enemyHeli = Heli("Enemy Heli");
		enemyHeli.AddComponent<npc_HeliController>();
		EarthLevel3Controller level = Play<EarthLevel3Controller>("Earth Level 3", level => {
			level.gameObject.AddComponent<TwoWayNukeTruckMultiplayerSceneManagement>().automaticallyJumpToNextLevel = false;
			level.myBaseControl = Base(1);
			level.theirBaseControl = Base(2);
			level.enemyHeliPrefab = enemyHeli;
			level.units = new BaseControl.Units[0];
			FillReferences(level);
		});
		Assert.Equal("initialConversation", Showing());
		Next();
		EngineHost.RunFor(0.3f);
		Next();
		Assert.True(level.trooperArrow.gameObject.activeSelf);
		for (int i = 0; i < 5; i++) {
			Next();
		}
		Assert.Equal("surfaceConversation2", Showing());
		Next();
		Assert.True(level.theirBaseControl.isPlaying && Logged("Spawning Enemy Heli"));
		EngineHost.RunFor(2f);
		for (int i = 0; i < 3; i++) {
			level.theirBaseControl.OnBombed();
		}
		EngineHost.RunFor(5.5f);
		AssertWon();

		Retry();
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
		EarthLevel4Management level = Play<EarthLevel4Management>("Earth Level 4", FillReferences, script: "Earth4Script");
		Assert.False(StandardHeliControlHUDController.GetInstance().rocketButton.activeSelf);
		Next();
		Next();
		Assert.Equal(level.cameraTargetHint, SceneManagement.GetInstance().GetMainCameraSimpleFollow().objectToFollow);
		EngineHost.RunFor(4.5f);
		Assert.True(Logged("Super tank playing") && level.titleCard.alpha == 0f);
		EngineHost.RunFor(90f);
		Assert.Equal("hint", Showing());
		Next();
		level.supertank.SendMessage("OnHealthExhausted");
		EngineHost.RunFor(1.1f);
		Assert.Equal("finityStone", Showing());
		Next();
		AssertWon();
		RetryAndLoseAllLives();
	}
}
