using TMPro;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class LevelRainbowTests : LevelTest {
	// J66: beamed down after the opening, "onSpawned" a second later; OnWin powers down, pauses
	// and plays "onWin", whose end wins the level.
	[Fact]
	public void Level1_PowerDown_Win() {
		RainbowLevel1Management level = Play<RainbowLevel1Management>("Rainbow Level 1");
		EngineHost.Step();
		Assert.True(SpaceShipController.GetInstance().camera.enabled);
		Assert.Contains("power plant", Next());
		Assert.True(SceneManagement.GetInstance().GetMainCamera().enabled);
		EngineHost.RunFor(1.1f);
		Assert.Contains("Down safely", Next());
		level.OnWin();
		Assert.True(Logged("PlaySound SFX/Power Down"));
		EngineHost.RunFor(3.1f);
		Assert.Equal(0f, Time.timeScale);
		Assert.Contains("power is down", Next());
		AssertWon();
	}


	// J67: after the opening the enemy heli is spawned at team 2's spawn with the level's HP and
	// both bases play; the enemy base bombed to its last life wins through the base messages.
	[Fact]
	public void Level2_BaseBattle_EnemyBaseBombed_Wins() {
		RainbowLevel2Controller level = Level2();
		EngineHost.Step();
		Assert.False(level.myBaseControl.isPlaying || level.theirBaseControl.isPlaying);
		Next();
		Assert.True(level.myBaseControl.isPlaying && level.theirBaseControl.isPlaying);
		HelicopterController enemy = UnityEngine.Object.FindObjectOfType<npc_HeliController>().GetComponent<HelicopterController>();
		Assert.Equal(new Vector3(80, 10, 0), enemy.transform.position);
		Assert.Equal(150, enemy.entityStats.maxHP);
		EngineHost.RunFor(1.1f);
		Assert.True(Logged("ATTACKING PLAYER") || Logged("ATTACKING GROUND UNITS"));
		for (int i = 0; i < 3; i++) {
			level.theirBaseControl.OnBombed();
		}
		EngineHost.RunFor(5.1f);
		AssertWon();
	}

	// J67: an enemy nuke truck reaching the player's base loses the level and plays "onLose".
	[Fact]
	public void Level2_BaseBattle_NukeTruckArrives_Loses() {
		RainbowLevel2Controller level = Level2();
		EngineHost.Step();
		Next();
		level.myBaseControl.OnEnemyNukeTruckArrived();
		EngineHost.RunFor(5.1f);
		Assert.True(Logged("You lost!"));
		Assert.Contains("destroyed our base", Next());
	}

	// J68: the first time the player is shrunk, "firstTimeShrunk" follows 4 s later; OnWin waits
	// 3 s, then "onWin" ends the level.
	[Fact]
	public void Level3_FirstShrink_Hint_Win() {
		RainbowLevel3Management level = Level3();
		EngineHost.Step();
		Next();
		SceneManagement.GetInstance().localPlayer.GetComponent<Shrinkable>().Shrink(0.5f);
		EngineHost.RunFor(4f);
		Assert.False(DialogManager.GetInstance().IsInConversation());
		EngineHost.RunFor(0.6f);
		Assert.Contains("I'm tiny", Next());
		level.OnWin();
		EngineHost.RunFor(3.1f);
		Assert.Contains("Small but mighty", Next());
		AssertWon();
	}

	// J69: the battle intro holds the controls and the camera on the hint, then wakes the
	// warbots; the last one killed fires OnLastBotKilled and the finity stone cutscene ends it.
	[Fact]
	public void Level4_Warbots_LastBotKilled_FinityStone() {
		RainbowLevel4Management level = Level4();
		bool lastBotKilled = false;
		level.OnLastBotKilled.AddListener(() => lastBotKilled = true);
		EngineHost.Step();
		Next();
		level.OnTriggeredBattle();
		EngineHost.Step();
		Assert.True(SceneManagement.GetInstance().controlsSuspended);
		EngineHost.RunFor(4f);
		Assert.False(SceneManagement.GetInstance().controlsSuspended);
		Assert.True(Logged("Warbot 1 starts playing") && Logged("Warbot 2 starts playing"));
		level.warbots[0].SendMessage("OnHealthExhausted");
		Assert.False(lastBotKilled);
		level.warbots[1].SendMessage("OnHealthExhausted");
		Assert.True(lastBotKilled);
		EngineHost.RunFor(1.1f);
		Assert.Equal(0f, level.finityStoneRig.transform.position.z);
		Assert.Contains("Another finity stone", Next());
		AssertWon();
	}

	[Theory]
	[InlineData(1)]
	[InlineData(3)]
	[InlineData(4)]
	public void LosingAllLives_EndsInDefeat(int levelNumber) {
		switch (levelNumber) {
			case 1: Play<RainbowLevel1Management>("Rainbow Level 1"); break;
			case 3: Level3(); break;
			case 4: Level4(); break;
		}
		EngineHost.Step();
		LoseAllLives();
	}

	static RainbowLevel2Controller Level2() {
		return Play<RainbowLevel2Controller>("Rainbow Level 2", l => {
			l.gameObject.AddComponent<TwoWayNukeTruckMultiplayerSceneManagement>().automaticallyJumpToNextLevel = false;
			l.myBaseControl = Base(1);
			l.theirBaseControl = Base(2);
			l.forceField = BootScenes.Make("Force Field");
			l.units = new[] { BaseControl.Units.Tank };
			l.enemyHeliPrefab = Heli("Enemy Heli", extras: heli => {
				heli.GetComponent<EntityStats>().team = 2;
				heli.AddComponent<npc_HeliController>();
			});
			GameObject.Find("Spawn 2").transform.position = new Vector3(80, 10, 0);
		});
	}

	static RainbowLevel3Management Level3() {
		return Play<RainbowLevel3Management>("Rainbow Level 3", null, null, player => player.AddComponent<Shrinkable>());
	}

	static RainbowLevel4Management Level4() {
		return Play<RainbowLevel4Management>("Rainbow Level 4", l => {
			l.titleCard = BootScenes.Add<TextMeshProUGUI>("Title Card", null);
			l.cameraTargetHint = BootScenes.Make("Camera Target Hint");
			l.finityStoneRig = BootScenes.Make("Finity Stone Rig", null, false);
			l.finityStoneRig.transform.position = new Vector3(3, 4, 5);
			l.finityStone = BootScenes.Add<FinityStone>("Finity Stone", l.finityStoneRig.transform);
			l.warbots = new[] { Warbot("Warbot 1"), Warbot("Warbot 2") };
		});
	}

	static WarbotInfernoController Warbot(string name) {
		WarbotInfernoController warbot = BootScenes.Add<WarbotInfernoController>(name, null);
		warbot.transform.position = new Vector3(500, 0, 0);
		return warbot;
	}
}
