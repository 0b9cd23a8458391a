/*
 * Plays the four Vulcant campaign levels from their openings to a win, and each to defeat by
 * losing every life. Level2, Level3 and Level4 build what each level reads from its inspector:
 * code blocks and a keypad; lava and shield objects with movers; and for the final boss every
 * GameObject or Transform field filled by reflection, plus Dr Gort, spawners and prefabs from Gort
 * and Prefab. The tests alternate EngineHost time steps with Next and match part of each
 * conversation line, so the waits must cover the level's scripted delays in sequence.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class LevelVulcantTests : LevelTest {
	// J70: the hint 30 s after the opening (none once the outside is opened); the first of three
	// shrunk tanks plays "onWin", the third wins: controls off, OnGameOver(1), "onWin".
	[Fact]
	public void Level1_ThreeTanksShrunk_Hint_Win() {
		VulcantLevel1Management level = Play<VulcantLevel1Management>("Vulcant Level 1");
		// The tank hint appears within the first 40 s; a further 30.5 s without opening the
		// outside brings the second hint.
		EngineHost.Step();
		EngineHost.RunFor(40f);
		Assert.Contains("tanks in that factory", Next());
		EngineHost.RunFor(30.5f);
		Assert.Contains("outside of the building", Next());
		level.OnFoundTankRoom();
		Assert.Contains("tank room", Next());
		level.OnShrunkTank();
		Assert.Contains("Tiny tanks", Next());
		// The second and third shrinks come back to back with no Next between them, and the win
		// waits 3.1 s.
		level.OnShrunkTank();
		level.OnShrunkTank();
		EngineHost.RunFor(3.1f);
		Assert.True(SceneManagement.GetInstance().controlsSuspended);
		AssertWon();
		Assert.Contains("Tiny tanks", Next());
	}

	// J71: the chosen code is on the four blocks and the keypad; typing it opens the door; two
	// pigs made inside 60 s win with "speedRun".
	[Fact]
	public void Level2_DoorCode_TwoPigs_SpeedRun() {
		bool doorOpened = false;
		VulcantLevel2Management level = Level2();
		// A listener on OnCodeValid turns the door opening into a flag the test can assert.
		level.codeScreenController.OnCodeValid.AddListener(() => doorOpened = true);
		CodeScreenController keypad = level.codeScreenController;
		// With one possible code, "A1B2", the blocks show it letter by letter, and the one letter
		// option "12AB34CD5" labels the nine keys in order.
		Assert.Equal("A1B2", string.Concat(level.codeBlocks.Select(b => b.tmpCharacter.text)));
		Assert.Equal("12AB34CD5", string.Concat(keypad.buttonTexts.Select(t => t.text)));
		EngineHost.Step();
		Next();
		// Each block's letter is typed by finding the key with the same text, so the code is
		// entered in block order: A, 1, B, 2.
		foreach (TextMeshPro character in level.codeBlocks.Select(b => b.tmpCharacter)) {
			keypad.CodeButtonPressed(keypad.buttonTexts.First(t => t.text == character.text));
		}
		// The code is submitted only after all four presses.
		keypad.CodeAccepted();
		Assert.True(doorOpened);
		// Each pig is a new PigCreatedNotification; the first brings the Oink line and the second,
		// inside 60 s, logs "Won in: ".
		BootScenes.Add<PigCreatedNotification>("Pig", null).OnPigCreated();
		Assert.Contains("Oink", Next());
		BootScenes.Add<PigCreatedNotification>("Pig", null).OnPigCreated();
		Assert.True(Logged("Won in: "));
		EngineHost.RunFor(3.1f);
		AssertWon();
		Assert.True(SceneManagement.GetInstance().IsStarAchieved("speedRun"));
	}

	// J72: the doorbell's conversation sends the lava on; a chicken burned before delivery is
	// scolded; the bomb destroyed breaks the giant shield, wins and turns the shield off on the map.
	[Fact]
	public void Level3_Doorbell_Chicken_GiantShield() {
		// The campaign selection state exists before the level starts so the win can set its
		// turnOffGiantShield flag.
		CampaignLevelSelectionState campaign = BootScenes.Add<CampaignLevelSelectionState>("Campaign Level Selection State", null);
		VulcantLevel3Management level = Level3();
		EngineHost.Step();
		Next();
		level.OnDoorBell();
		Assert.Contains("Leave the chicken", Next());
		// The doorbell conversation sets the lava moving along its mover.
		Assert.True(level.lava.IsInTransit());
		// A chicken given stats and sent OnHealthExhausted plays a chicken burned before delivery.
		BootScenes.Add<ChickenDrumstickController>("Chicken", null).gameObject.AddComponent<EntityStats>().SendMessage("OnHealthExhausted");
		Assert.Contains("burned my chicken", Next());
		// Delivering and then destroying the chicken starts no conversation.
		level.OnChickenDelivered();
		level.OnChickenDestroyed();
		Assert.False(DialogManager.GetInstance().IsInConversation());
		BootScenes.Add<BigBombForGiantShield>("Big Bomb", null).SendMessage("OnHealthExhausted");
		// Three seconds after the bomb the shield camera is moving; 6.5 s later the outside
		// shield's mesh renderer is off.
		EngineHost.RunFor(3f);
		Assert.True(level.giantShieldCamera.enabled && level.giantShieldCamera.GetComponent<Mover>().IsInTransit());
		EngineHost.RunFor(6.5f);
		Assert.False(level.giantShieldOutside.GetComponentInChildren<MeshRenderer>().enabled);
		AssertWon();
		Assert.Contains("shield is down", Next());
		Assert.True(campaign.turnOffGiantShield);
	}

	// J73: the big Skip shows during the opening only; approaching the ship brings the title and
	// Dr Grag; mini tanks are spawned, found tiny and killed; the engineers attack and become pigs;
	// Gort grows and summons until his panel is destroyed; phase 2 counts the satellite dishes on
	// the HUD (a hint after 10 s); Gort walks to phase 3, whose button leads to the win; then the
	// explosion, the final conversations and the life-spark finale unlock hat 13, save it and win.
	[Fact]
	public void Level4_FinalBoss_AllPhases_Hat13() {
		VulcantLevel4Management level = Level4();
		EngineHost.Step();
		// The big Skip button is visible from the first frame and hidden once the opening line is
		// dismissed.
		Assert.True(level.bigSkipButton.gameObject.activeSelf);
		Assert.Contains("docked above the volcano", Next());
		Assert.False(level.bigSkipButton.gameObject.activeSelf);
		level.OnPlayerApproachedDrGragsShip();
		EngineHost.Step();
		// From here each RunFor lets the next scripted phase start before Next reads its line, so
		// the waits must stay in this order and length.
		Assert.True(level.titleCard.gameObject.activeSelf && level.smallEngyCloseupCamera.enabled);
		EngineHost.RunFor(4f);
		Assert.Contains("Meet my tanks", Next());
		EngineHost.RunFor(4f);
		Assert.Contains("tiny", Next());
		EngineHost.RunFor(7.5f);
		// Four spawned mini tanks, named "Mini Tank(Clone)" by Instantiate, must all be dead.
		Assert.Equal(4, Object.FindObjectsOfType<EntityStats>().Count(e => e.name == "Mini Tank(Clone)" && e.isDead()));
		Assert.Contains("attack", Next());
		EngineHost.RunFor(7f);
		Assert.NotNull(GameObject.Find("Pig(Clone)"));
		Assert.Contains("time to become big", Next());
		EngineHost.RunFor(13f);
		// Gort's scale grows to 33 on every axis.
		Assert.Equal(Vector3.one * 33f, level.evilDrGort.transform.localScale);
		Assert.NotNull(GameObject.Find("Baddie(Clone)"));
		level.evilDrGort.NotifyControlPanelDestroyed();
		EngineHost.RunFor(9f);
		// In phase 2 the HUD's time text shows the dish count, 4 at the start.
		Assert.Equal("4 satellites left", StandardHeliControlHUDController.GetInstance().timeText.text);
		EngineHost.RunFor(11f);
		Assert.Contains("satellite dishes", Next());
		// All four dishes are destroyed in one frame.
		for (int i = 0; i < 4; i++) {
			level.OnSatelliteDishDestroyed();
		}
		// RunUntil polls the quick dialog text for up to 5 s, since the giant fans line is reached
		// without a Next.
		Assert.True(EngineHost.RunUntil(() => DialogManager.GetInstance().quickDialogUI.dialogText.text.Contains("giant fans"), 5f));
		EngineHost.RunFor(7f);
		level.OnGrowyShrinkyButtonPushed();
		EngineHost.RunFor(19f);
		Assert.Contains("exploding", Next());
		EngineHost.RunFor(2.6f);
		Assert.False(level.drGragsSpaceStation.activeSelf);
		Assert.Contains("coming together", Next());
		Assert.True(level.epicharikakyViewCamera.enabled);
		EngineHost.RunFor(8.5f);
		Assert.Contains("life spark", Next());
		AssertWon();
		// The unlock is read back through SavedData.Load, so hat 13 must have been written to
		// storage and not only held in memory.
		Assert.Contains(13, SavedData.Load().hatIDsUnlocked);
		Assert.Contains("Thanks for playing", Next());
	}

	/// <summary>
	/// Each level number builds that level with its win test's setup, or none for level 1, then
	/// loses every life.
	/// </summary>
	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	[InlineData(4)]
	public void LosingAllLives_EndsInDefeat(int levelNumber) {
		switch (levelNumber) {
			case 1: Play<VulcantLevel1Management>("Vulcant Level 1"); break;
			case 2: Level2(); break;
			case 3: Level3(); break;
			case 4: Level4(); break;
		}
		EngineHost.Step();
		LoseAllLives();
	}

	static VulcantLevel2Management Level2() {
		return Play<VulcantLevel2Management>("Vulcant Level 2", l => {
			// One possible code and one letter option leave the level no choice, so the code is
			// A1B2 and the key labels are fixed.
			l.possibleCodes = new[] { "A1B2" };
			l.letterOptions = new[] { "12AB34CD5" };
			// Four blocks, one per code character, each with a TextMeshPro for its letter.
			l.codeBlocks = Enumerable.Range(0, 4).Select(i => {
				CodeBlockController block = BootScenes.Add<CodeBlockController>("Code Block " + i, null);
				block.tmpCharacter = block.gameObject.AddComponent<TextMeshPro>();
				return block;
			}).ToArray();
			// The screen is made inactive and switched on only after its code field and nine keys
			// exist.
			GameObject screen = BootScenes.Make("Code Screen", null, false);
			l.codeScreenController = screen.AddComponent<CodeScreenController>();
			l.codeScreenController.codeField = BootScenes.Add<InputField>("Code", screen.transform);
			l.codeScreenController.buttonTexts = Enumerable.Range(0, 9).Select(i => BootScenes.Add<Text>("Key " + i, screen.transform)).ToArray();
			screen.SetActive(true);
		});
	}

	static VulcantLevel3Management Level3() {
		return Play<VulcantLevel3Management>("Vulcant Level 3", l => {
			l.giantShieldCamera = BootScenes.Make("Giant Shield Camera", null, false).AddComponent<Camera>();
			l.giantShieldCamera.gameObject.AddComponent<AmbientSound>();
			// The shield camera gets a Mover heading 50 units up, whose IsInTransit the level 3
			// test checks.
			MovingTo(l.giantShieldCamera.gameObject);
			l.giantShieldCamera.gameObject.SetActive(true);
			// MovingTo gives the lava its mover so the doorbell test can see it in transit.
			l.lava = MovingTo(BootScenes.Make("Lava", null, false));
			l.lava.gameObject.SetActive(true);
			l.giantShieldAmbientSound = BootScenes.Add<AmbientSound>("Giant Shield Sound", null);
			l.destructionOfGiantShieldExplosions = new[] { BootScenes.Make("Explosion 1"), BootScenes.Make("Explosion 2") };
			l.giantShieldHorizontalWarp = BootScenes.Make("Horizontal Warp");
			l.giantShieldVerticalWarp = BootScenes.Make("Vertical Warp");
			l.giantShieldOutside = BootScenes.Make("Giant Shield Outside");
			// The mesh is a child of the outside shield, so GetComponentInChildren finds its
			// MeshRenderer when the test checks it is off.
			GameObject shieldMesh = BootScenes.Make("Shield Mesh", l.giantShieldOutside.transform, false);
			shieldMesh.AddComponent<MeshRenderer>();
			shieldMesh.AddComponent<NetworkFadeControl>();
			shieldMesh.SetActive(true);
		});
	}

	/// <summary>
	/// The level's inspector: Dr Gort, the spawners and their prefabs as the scene holds them; the
	/// rest plain objects, each Mover with a way up.
	/// </summary>
	static VulcantLevel4Management Level4() {
		return Play<VulcantLevel4Management>("Vulcant Level 4", l => {
			// Every public GameObject or Transform field gets a new object named after the field;
			// a Transform field takes that object's transform.
			foreach (FieldInfo field in typeof(VulcantLevel4Management).GetFields().Where(f => f.FieldType == typeof(GameObject) || f.FieldType == typeof(Transform))) {
				GameObject go = BootScenes.Make(field.Name);
				field.SetValue(l, field.FieldType == typeof(GameObject) ? go : go.transform);
			}
			// Gort is built separately because his field holds his controller type, which the loop
			// above passes over.
			l.evilDrGort = Gort();
			FillReferences(l);
			FillReferences(l.phase3PlayerPosition);
			l.smallEngyCloseupCamera.gameObject.AddComponent<UnityStandardAssets.ImageEffects.DepthOfField>();
			foreach (Component c in new Component[] { l.smallEngyCloseupCamera, l.outerSpaceCamera, l.phase3Spawner }) {
				c.gameObject.AddComponent<Mover>();
			}
			// Every Mover under the level, inactive ones included, gets two waypoints: its own
			// transform and an "Up" point at (0, 50, 0), at speed 50.
			foreach (Mover mover in l.GetComponentsInChildren<Mover>(true)) {
				mover.waypoints = new[] { mover.transform, BootScenes.Make("Up").transform };
				mover.waypoints[1].position = Vector3.up * 50;
				mover.speed = 50;
			}
			l.screenFaderFront.gameObject.AddComponent<Image>();
			l.screenFaderBack.gameObject.AddComponent<Image>();
			l.lifeSparkLight.gameObject.AddComponent<LightFader>();
			l.lifeSparkLightBurst.gameObject.AddComponent<Light>();
			// One mini tank prefab serves both hint spawns.
			GameObject tank = Prefab("Mini Tank");
			l.targetHintSmallTankTargetLeft.gameObject.AddComponent<NPCSpawn>().prefabToSpawn = tank;
			l.targetHintSmallTankTargetRight.gameObject.AddComponent<NPCSpawn>().prefabToSpawn = tank;
			BootScenes.Add<NPCSpawn>("Pig Spawn", l.pigGroupSpawn.transform).prefabToSpawn = Prefab("Pig");
			// The baddie prefab's helicopter controller has shouldRespawn turned off.
			l.baddiePrefabs = new[] { Prefab("Baddie", go => go.AddComponent<HelicopterController>().shouldRespawn = false) };
			l.phase3SpawnerPrefabs = new[] { Prefab("Phase 3 Baddie") };
		});
	}

	/// <summary>Dr Gort: his Mover's eight waypoints, body, antenna, one control panel, one ear beam, spawner.</summary>
	static npc_GiantEngineerController Gort() {
		GameObject go = BootScenes.Make("Dr Gort", null, false);
		// Gort's Mover gets eight waypoint transforms.
		go.AddComponent<Mover>().waypoints = Enumerable.Range(0, 8).Select(i => BootScenes.Make("Waypoint " + i).transform).ToArray();
		BootScenes.Add<Animator>("Body", go.transform);
		npc_GiantEngineerController gort = go.AddComponent<npc_GiantEngineerController>();
		gort.antennaGlowies = new[] { BootScenes.Make("Glow", go.transform) };
		gort.controlPanels = new[] { BootScenes.Add<EntityStats>("Control Panel", go.transform) };
		gort.earBeams = new[] { BootScenes.Add<LineRenderer>("Ear Beam", go.transform) };
		// The ear beam tracks an array of two transform slots.
		gort.earBeams[0].gameObject.AddComponent<LineRendererUpdateLinePosition>().transformsToTrack = new Transform[2];
		gort.spawner = BootScenes.Add<NPCSpawn>("Spawner", null);
		gort.spawnParticlesPrefab = Prefab("Spawn Particles");
		gort.evilDrGragEnergyBallPrefab = Prefab("Energy Ball");
		go.SetActive(true);
		return gort;
	}

	/// <summary>
	/// Builds an inactive object on team 2 with a rigidbody and stats and lets fill add more. It
	/// then activates the object EngineHost.MakePrefab returns, while the method itself returns go.
	/// </summary>
	static GameObject Prefab(string name, System.Action<GameObject> fill = null) {
		GameObject go = BootScenes.Make(name, null, false);
		go.AddComponent<Rigidbody>();
		go.AddComponent<EntityStats>().team = 2;
		fill?.Invoke(go);
		EngineHost.MakePrefab(go).SetActive(true);
		return go;
	}

	/// <summary>
	/// Adds a Mover to go with a From waypoint and a To waypoint at (0, 50, 0), both under go's
	/// parent, and returns the mover so the caller can keep it.
	/// </summary>
	static Mover MovingTo(GameObject go) {
		Mover mover = go.AddComponent<Mover>();
		mover.waypoints = new[] { BootScenes.Make("From", go.transform.parent).transform, BootScenes.Make("To", go.transform.parent).transform };
		mover.waypoints[1].position = new Vector3(0, 50, 0);
		return mover;
	}
}
