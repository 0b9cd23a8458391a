using System.Linq;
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
		EngineHost.Step();
		EngineHost.RunFor(40f);
		Assert.Contains("tanks in that factory", Next());
		EngineHost.RunFor(30.5f);
		Assert.Contains("outside of the building", Next());
		level.OnFoundTankRoom();
		Assert.Contains("tank room", Next());
		level.OnShrunkTank();
		Assert.Contains("Tiny tanks", Next());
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
		level.codeScreenController.OnCodeValid.AddListener(() => doorOpened = true);
		CodeScreenController keypad = level.codeScreenController;
		Assert.Equal("A1B2", string.Concat(level.codeBlocks.Select(b => b.tmpCharacter.text)));
		Assert.Equal("12AB34CD5", string.Concat(keypad.buttonTexts.Select(t => t.text)));
		EngineHost.Step();
		Next();
		foreach (TextMeshPro character in level.codeBlocks.Select(b => b.tmpCharacter)) {
			keypad.CodeButtonPressed(keypad.buttonTexts.First(t => t.text == character.text));
		}
		keypad.CodeAccepted();
		Assert.True(doorOpened);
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
		CampaignLevelSelectionState campaign = BootScenes.Add<CampaignLevelSelectionState>("Campaign Level Selection State", null);
		VulcantLevel3Management level = Level3();
		EngineHost.Step();
		Next();
		level.OnDoorBell();
		Assert.Contains("Leave the chicken", Next());
		Assert.True(level.lava.IsInTransit());
		BootScenes.Add<ChickenDrumstickController>("Chicken", null).gameObject.AddComponent<EntityStats>().SendMessage("OnHealthExhausted");
		Assert.Contains("burned my chicken", Next());
		level.OnChickenDelivered();
		level.OnChickenDestroyed();
		Assert.False(DialogManager.GetInstance().IsInConversation());
		BootScenes.Add<BigBombForGiantShield>("Big Bomb", null).SendMessage("OnHealthExhausted");
		EngineHost.RunFor(3f);
		Assert.True(level.giantShieldCamera.enabled && level.giantShieldCamera.GetComponent<Mover>().IsInTransit());
		EngineHost.RunFor(6.5f);
		Assert.False(level.giantShieldOutside.GetComponentInChildren<MeshRenderer>().enabled);
		AssertWon();
		Assert.Contains("shield is down", Next());
		Assert.True(campaign.turnOffGiantShield);
	}

	// J73 (opening and ending): the big Skip shows during the opening only; approaching the ship
	// brings the title and Dr Grag; after the win the explosion, the final conversations and the
	// life-spark finale unlock hat 13, save it and win.
	[Fact]
	public void Level4_FinalBoss_Opening_Ending_Hat13() {
		VulcantLevel4Management level = Level4();
		EngineHost.Step();
		Assert.True(level.bigSkipButton.gameObject.activeSelf);
		Assert.Contains("docked above the volcano", Next());
		Assert.False(level.bigSkipButton.gameObject.activeSelf);
		level.OnPlayerApproachedDrGragsShip();
		EngineHost.Step();
		Assert.True(level.titleCard.gameObject.activeSelf && level.smallEngyCloseupCamera.enabled);
		EngineHost.RunFor(4f);
		Assert.Contains("Meet my tanks", DialogManager.GetInstance().quickDialogUI.dialogText.text);
		DialogManager.GetInstance().OnEndDialog();
		level.OnWin();
		Assert.Contains("exploding", Next());
		EngineHost.RunFor(2.6f);
		Assert.False(level.drGragsSpaceStation.activeSelf);
		Assert.Contains("coming together", Next());
		Assert.True(level.epicharikakyViewCamera.enabled);
		EngineHost.RunFor(8.5f);
		Assert.Contains("life spark", Next());
		AssertWon();
		Assert.Contains(13, SavedData.Load().hatIDsUnlocked);
		Assert.Contains("Thanks for playing", Next());
	}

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
			l.possibleCodes = new[] { "A1B2" };
			l.letterOptions = new[] { "12AB34CD5" };
			l.codeBlocks = Enumerable.Range(0, 4).Select(i => {
				CodeBlockController block = BootScenes.Add<CodeBlockController>("Code Block " + i, null);
				block.tmpCharacter = block.gameObject.AddComponent<TextMeshPro>();
				return block;
			}).ToArray();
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
			MovingTo(l.giantShieldCamera.gameObject);
			l.giantShieldCamera.gameObject.SetActive(true);
			l.lava = MovingTo(BootScenes.Make("Lava", null, false));
			l.lava.gameObject.SetActive(true);
			l.giantShieldAmbientSound = BootScenes.Add<AmbientSound>("Giant Shield Sound", null);
			l.destructionOfGiantShieldExplosions = new[] { BootScenes.Make("Explosion 1"), BootScenes.Make("Explosion 2") };
			l.giantShieldHorizontalWarp = BootScenes.Make("Horizontal Warp");
			l.giantShieldVerticalWarp = BootScenes.Make("Vertical Warp");
			l.giantShieldOutside = BootScenes.Make("Giant Shield Outside");
			GameObject shieldMesh = BootScenes.Make("Shield Mesh", l.giantShieldOutside.transform, false);
			shieldMesh.AddComponent<MeshRenderer>();
			shieldMesh.AddComponent<NetworkFadeControl>();
			shieldMesh.SetActive(true);
		});
	}

	/// <summary>Only what the opening and the ending touch.</summary>
	static VulcantLevel4Management Level4() {
		return Play<VulcantLevel4Management>("Vulcant Level 4", l => {
			l.bigSkipButton = BootScenes.Add<Button>("Big Skip", null);
			l.titleCard = BootScenes.Add<TextMeshProUGUI>("Title Card", null);
			l.smallEngyCloseupCamera = BootScenes.Add<Camera>("Small Engy Closeup Camera", null);
			l.epicharikakyViewCamera = BootScenes.Add<Camera>("Epicharikaky View Camera", null);
			l.epicharikakyViewShaker = l.epicharikakyViewCamera.gameObject.AddComponent<EZCameraShake.CameraShaker>();
			l.epicharikakyViewMover = MovingTo(BootScenes.Make("Epicharikaky View", null, false));
			l.epicharikakyViewMover.gameObject.SetActive(true);
			foreach (string name in new[] { "behindCameraWall", "baddieDestroyer", "evilDrGragSwimming", "spaceStationExterior", "finalExplosion", "finityStoneGluten", "drGragsSpaceStation", "burger" }) {
				typeof(VulcantLevel4Management).GetField(name).SetValue(l, BootScenes.Make(name));
			}
			l.screenFaderFront = Fader("Screen Fader Front");
			l.screenFaderBack = Fader("Screen Fader Back");
			l.lifeSparkParticles = BootScenes.Add<ParticleSystem>("Life Spark Particles", null);
			l.lifeSparkLight = BootScenes.Add<Light>("Life Spark Light", null);
			l.lifeSparkLight.gameObject.AddComponent<LightFader>();
			l.lifeSparkLightBurst = BootScenes.Add<Light>("Life Spark Burst", null).gameObject.AddComponent<LightFader>();
			l.sideShields = new GameObject[0];
			l.giantGrowParticles = new ParticleSystem[0];
			l.finityStones = new Mover[0];
			l.lifeSparkEngineers = new Animator[0];
		});
	}

	static SpriteFader Fader(string name) {
		GameObject fader = BootScenes.Make(name, null, false);
		fader.AddComponent<Image>();
		SpriteFader spriteFader = fader.AddComponent<SpriteFader>();
		fader.SetActive(true);
		return spriteFader;
	}

	static Mover MovingTo(GameObject go) {
		Mover mover = go.AddComponent<Mover>();
		mover.waypoints = new[] { BootScenes.Make("From", go.transform.parent).transform, BootScenes.Make("To", go.transform.parent).transform };
		mover.waypoints[1].position = new Vector3(0, 50, 0);
		return mover;
	}
}
