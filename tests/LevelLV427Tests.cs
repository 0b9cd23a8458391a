/*
 * Plays the four LV427 campaign levels, checking each scripted conversation, camera switch, timer
 * and win in the order the level runs them, plus a loss test for every level. The static helpers
 * Level1, Level3, Level4 and Engineer build the inspector objects each level needs before Play
 * starts it, so the win tests and the loss theory share one setup. Conversations are moved on with
 * Next, whose returned line is matched in part, and time is advanced with EngineHost.
 */
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class LevelLV427Tests : LevelTest {
	// J62: the foundry found pauses play for its conversation; the reminder trigger, switched on
	// when the engineer opens the door, reminds an empty-handed player; OnWin ends the level at once.
	[Fact]
	public void Level1_Foundry_EngineerReminder_Win() {
		LV427Level1Management level = Level1();
		EngineHost.Step();
		// The reminder trigger starts off and is switched on only by OnEngineerOpenedDoor below.
		Assert.False(level.bringEngineerReminder.gameObject.activeSelf);
		Assert.Contains("foundry down there", Next());
		// Time scale drops to 0 here and returns to 1 once Next closes the foundry conversation.
		level.OnFoundFoundry();
		Assert.Equal(0f, Time.timeScale);
		Assert.Contains("There's the foundry", Next());
		Assert.Equal(1f, Time.timeScale);
		level.OnEngineerOpenedDoor();
		// Sending OnTriggerEnter with the local player's collider plays the empty-handed player
		// entering the reminder zone.
		level.bringEngineerReminder.SendMessage("OnTriggerEnter", SceneManagement.GetInstance().localPlayer.GetComponent<Collider>());
		Assert.Contains("Don't forget the engineer", Next());
		level.OnWin();
		// One frame is enough for the win, with no delay.
		EngineHost.Step();
		AssertWon();
	}

	// J63: Dr Grag's transmission on the ship's telescreen, the special engineer made vulnerable
	// after the title card, killed, exploded, then "onWin" ends the level.
	[Fact]
	public void Level2_DrGrag_SpecialEngineer_Win() {
		LV427Level2Management level = Play<LV427Level2Management>("LV427 Level 2", l => {
			l.titleCard = BootScenes.Add<TextMeshProUGUI>("Title Card", null);
			l.drGragTelescreenSprite = BootScenes.Make("Dr Grag Telescreen", null, false).AddComponent<SpriteRenderer>();
			l.explosionPrefab = BootScenes.Make("Explosion", null, false);
			l.specialEngineer = Engineer("Special Engineer");
			// The engineer starts invulnerable so the test can see the level clear the flag after
			// the title card.
			l.specialEngineer.GetComponent<EntityStats>().invulnerable = true;
		});
		EngineHost.Step();
		Assert.Contains("Incoming transmission", Next());
		// The transmission shows on the telescreen camera with Dr Grag's sprite; the first Next
		// hides the sprite and the second brings back the main camera.
		Assert.True(SpaceShipController.GetInstance().telescreenCamera.enabled);
		Assert.True(level.drGragTelescreenSprite.gameObject.activeSelf);
		Next();
		Assert.False(level.drGragTelescreenSprite.gameObject.activeSelf);
		Next();
		Assert.True(SceneManagement.GetInstance().GetMainCamera().enabled);
		level.OnFoundSpecialEngineerBase();
		// Seven seconds cover the title card before the engineer is expected to be vulnerable.
		EngineHost.RunFor(7f);
		Assert.False(level.specialEngineer.GetComponent<EntityStats>().invulnerable);
		Assert.Contains("Attack, my engineer", Next());
		level.OnSpecialEngineerKilled();
		// 1.1 s after the kill the engineer's line plays and the engineer is hidden; 3.1 s more
		// brings the flight line that ends the level.
		EngineHost.RunFor(1.1f);
		Assert.Contains("my engineer!", Next());
		Assert.False(level.specialEngineer.gameObject.activeSelf);
		EngineHost.RunFor(3.1f);
		Assert.Contains("Dr Grag has fled", Next());
		AssertWon();
	}

	// J64: the opening shows the truck and the craft; the big button starts the 30 s
	// self-destruct; a win inside 20 s stops the timer and earns "speedRun".
	[Fact]
	public void Level3_Escape_WinBeforeTheBlast() {
		LV427Level3Management level = Level3();
		// Half a second into the opening the truck camera is live; each Next moves to the craft's
		// camera and then to the main camera.
		EngineHost.RunFor(0.5f);
		Assert.True(level.iceCreamTruckCamera.enabled);
		Assert.Contains("ice cream truck", Next());
		Assert.True(level.dinkyPlatypusCamera.enabled);
		Next();
		Assert.True(SceneManagement.GetInstance().GetMainCamera().enabled);
		level.OnBigButtonPushed();
		// The countdown starts at 0:30; the win comes after 5 s, well inside the 20 s that earns
		// speedRun.
		Assert.Equal("0:30", StandardHeliControlHUDController.GetInstance().timeText.text);
		EngineHost.RunFor(5f);
		level.OnWin();
		EngineHost.RunFor(3.1f);
		Assert.Contains("We made it out", Next());
		AssertWon();
		Assert.True(SceneManagement.GetInstance().IsStarAchieved("speedRun"));
		// Another 30 s runs past where the countdown would have ended, and no "You lost!" may
		// appear, so the win stopped the timer.
		EngineHost.RunFor(30f);
		Assert.False(Logged("You lost!"));
	}

	// J64: when the self-destruct timer runs out the base blows up: OnGameOver(2), then "onBlownUp".
	[Fact]
	public void Level3_Escape_TimerRunsOut_BlowsUp() {
		LV427Level3Management level = Level3();
		EngineHost.Step();
		Next();
		Next();
		level.OnBigButtonPushed();
		// 34 s passes the 30 s countdown with time left for the blast sequence.
		EngineHost.RunFor(34f);
		Assert.True(Logged("You lost!"));
		// The white screen's alpha reaching 1 shows the blast fade completed.
		Assert.Equal(1f, level.whiteScreen.GetComponent<SpriteRenderer>().color.a);
		Assert.Contains("base blew up", Next());
	}

	// J65: the grabber doubled, the hint after 30 s without the beam, the finity stone cutscene on
	// the win, and its conversation ends the level.
	[Fact]
	public void Level4_AlienCrawler_Hint_FinityStone() {
		LV427Level4Management level = Level4();
		EngineHost.Step();
		// The grabber's x scale of 2 is the doubled size.
		Assert.Equal(2f, SceneManagement.GetInstance().localPlayer.helicopterBody.tractorBeamGrabber.transform.localScale.x);
		Next();
		// 30.5 s without using the beam brings the tractor beam hint.
		EngineHost.RunFor(30.5f);
		Assert.Contains("tractor beam", Next());
		level.OnWin();
		EngineHost.RunFor(1.1f);
		Assert.True(level.finityStone.gameObject.activeSelf);
		// The rig takes the hint's x and y, (5, 6), while its z ends at 0 rather than the hint's
		// 7.
		Assert.Equal(new Vector3(5, 6, 0), level.finityStoneRig.transform.position);
		Assert.Contains("A finity stone", Next());
		AssertWon();
	}

	/// <summary>
	/// Each level number builds that level with the setup its win test uses, except level 2, which
	/// needs only its title card, and then loses every life.
	/// </summary>
	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	[InlineData(4)]
	public void LosingAllLives_EndsInDefeat(int levelNumber) {
		switch (levelNumber) {
			case 1: Level1(); break;
			case 2: Play<LV427Level2Management>("LV427 Level 2", l => l.titleCard = BootScenes.Add<TextMeshProUGUI>("Title Card", null)); break;
			case 3: Level3(); break;
			case 4: Level4(); break;
		}
		EngineHost.Step();
		LoseAllLives();
	}

	static LV427Level1Management Level1() {
		return Play<LV427Level1Management>("LV427 Level 1", l => {
			// The reminder is a trigger collider wired to the level's OnEngineerReminderTriggered,
			// which the level 1 test fires through OnTriggerEnter.
			l.bringEngineerReminder = BootScenes.Add<trigger_base>("Bring Engineer Reminder", null);
			l.bringEngineerReminder.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			l.bringEngineerReminder.onTriggered.AddListener(l.OnEngineerReminderTriggered);
		});
	}

	static LV427Level3Management Level3() {
		return Play<LV427Level3Management>("LV427 Level 3", l => {
			l.iceCreamTruckCamera = BootScenes.Add<Camera>("Ice Cream Truck Camera", null);
			l.dinkyPlatypusCamera = BootScenes.Add<Camera>("Dinky Platypus Camera", null);
			GameObject white = BootScenes.Make("White Screen", null, false);
			// The white screen starts fully transparent, alpha 0, so a later alpha of 1 shows the
			// fade ran.
			white.AddComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
			l.whiteScreen = white.AddComponent<SpriteFader>();
			white.SetActive(true);
		}, typeof(DinkyPlatypusController), player => {
			DinkyPlatypusController dinky = player.GetComponent<DinkyPlatypusController>();
			dinky.shieldGO = BootScenes.Make("Shield", player.transform);
			dinky.smokeFrontLeft = BootScenes.Add<ParticleSystem>("Smoke FL", player.transform);
			dinky.smokeFrontRight = BootScenes.Add<ParticleSystem>("Smoke FR", player.transform);
			dinky.smokeBackLeft = BootScenes.Add<ParticleSystem>("Smoke BL", player.transform);
			dinky.smokeBackRight = BootScenes.Add<ParticleSystem>("Smoke BR", player.transform);
		});
	}

	static LV427Level4Management Level4() {
		return Play<LV427Level4Management>("LV427 Level 4", l => {
			l.titleCard = BootScenes.Add<TextMeshProUGUI>("Title Card", null);
			l.finityStoneRig = BootScenes.Make("Finity Stone Rig", null, false);
			l.finityStone = BootScenes.Add<FinityStone>("Finity Stone", l.finityStoneRig.transform);
			// The hint sits at (5, 6, 7); the level 4 test expects the rig at (5, 6, 0).
			l.finityStoneTransformHint = BootScenes.Make("Finity Stone Hint").transform;
			l.finityStoneTransformHint.position = new Vector3(5, 6, 7);
		});
	}

	/// <summary>An engineer as the scene holds one: its body and detection zones.</summary>
	static npc_engineer Engineer(string name) {
		// The object stays inactive until the end, so the npc_engineer added last wakes only after
		// its rigidbody, stats, body and zones exist.
		GameObject engineer = BootScenes.Make(name, null, false);
		engineer.AddComponent<Rigidbody>();
		engineer.AddComponent<EntityStats>();
		engineer.AddComponent<ColliderDetection>();
		BootScenes.Make("Body", engineer.transform).AddComponent<Animation>();
		BootScenes.Add<EntityDetection>("Friend Zone", engineer.transform);
		BootScenes.Add<EntityDetection>("Dont Continue Moving Zone", engineer.transform);
		BootScenes.Add<MonobehaviourDetection>("Fix It Detection Zone", engineer.transform);
		BootScenes.Add<MonobehaviourDetection>("Fix It Zone", engineer.transform);
		npc_engineer controller = engineer.AddComponent<npc_engineer>();
		engineer.SetActive(true);
		return controller;
	}
}
