using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class BootTests : GameTest {
	// J01 + J03 client half: the start's path from "Game Pre Entry" to the entry screen.
	[Fact]
	public void PreEntry_BootsGameManagement_AndGoesToGameEntry() {
		BootScenes.Register(true);
		SceneManager.LoadScene("Game Pre Entry");
		EngineHost.RunFor(1f);
		Assert.True(Logged("version 1.0 (1)"));
		Assert.Equal("Game Entry", SceneManager.GetActiveScene().name);
		Assert.NotNull(GameManagement.GetInstance().savedData);
		Assert.False(GameManagement.GetInstance().textNotForDistribution.activeSelf);
		Assert.False(SRDebug.IsInitialized);
		Assert.False(Logged("BE AWARE"));
	}

	// J01: a build not for distribution shows the text, sets up the debug panel and checks the
	// catalogue; a non-production API address is reported.
	[Fact]
	public void NotForDistribution_ShowsText_AndRunsChecks() {
		GameManagement gm = BootGame(false);
		Assert.True(gm.textNotForDistribution.activeSelf);
		Assert.True(SRDebug.IsInitialized);
		Assert.False(Logged("twice"));

		string production = FastestTimeSender.apiURL;
		try {
			FastestTimeSender.apiURL = "http://127.0.0.1:1";
			gm.hatInfos[2].order = 1;
			gm.SendMessage("Awake");
		} finally {
			FastestTimeSender.apiURL = production;
		}
		Assert.True(Logged("[Error] Found order 1 twice for info with id=10 and name=Beanie"));
		Assert.True(Logged("[Error] BE AWARE - API URL"));
	}

	// J02: modals show their text, time out, a newer Show cancels the older timer, and the
	// achievement callback runs on the tap.
	[Fact]
	public void Modals_ShowHideAndCallBack() {
		GameManagement gm = BootGame();
		gm.ShowError("Disk full");
		Assert.True(gm.errorMessageModal.gameObject.activeSelf);
		Assert.Equal("Disk full", gm.errorMessageModal.bodyTextUI.text);
		Assert.True(Logged("[Error] [User] Disk full"));

		gm.ShowAlert("Hi", "first", 1f);
		EngineHost.RunFor(0.5f);
		gm.ShowAlert("Hi", "second", 2f);
		EngineHost.RunFor(1f);
		Assert.True(gm.alertModal.gameObject.activeSelf);
		Assert.Equal("second", gm.alertModal.bodyTextUI.text);
		EngineHost.RunFor(1.2f);
		Assert.False(gm.alertModal.gameObject.activeSelf);

		gm.ShowNotification("Saved", 1f);
		Assert.Equal("Saved", gm.notificationModal.titleTextUI.text);
		EngineHost.RunFor(1.2f);
		Assert.False(gm.notificationModal.gameObject.activeSelf);

		int taps = 0;
		gm.ShowAchievementModal("Medal!", () => taps++, -1, "Wear");
		Assert.Equal("Wear", gm.achievementModal.buttonText.text);
		gm.achievementModal.ButtonTapped();
		Assert.Equal(1, taps);
		Assert.False(gm.achievementModal.gameObject.activeSelf);

		gm.ShowLoadingScreenFor("COII Level 1");
		Assert.True(gm.loadingScreen.gameObject.activeSelf);
		Assert.Equal("COII Level 1", gm.loadingScreen.titleText.text);
		Assert.Equal(gm.tips[0], gm.loadingScreen.tipText.text);
	}

	// J03 server half: without -msfLoadScene the server reports it and starts nothing; with it the
	// dedicated server starts that level at the given address and port.
	[Fact]
	public void DedicatedServer_StartsTheLevelFromTheCommandLine() {
		EngineHost.platform = RuntimePlatform.LinuxPlayer;
		BootScenes.Register(true);
		SceneManager.LoadScene("Game Pre Entry");
		EngineHost.RunFor(0.1f);
		Assert.True(GameObject.Find("Server Goodies").activeSelf);
		Assert.False(GameObject.Find("Camera").GetComponent<AudioListener>().enabled);
		Msf.Connection.Connect();
		Assert.True(Logged("[Error] [Msf] A scene to load was not provided"));
		Assert.False(Logged("Starting dedicated server"));

		EngineHost.commandLineArgs = new[] { "-msfLoadScene", "Multiplayer Level - Bomb Delivery", "-msfMachineIp", "127.0.0.5", "-msfAssignedPort", "7777" };
		SceneManager.LoadScene("Game Pre Entry");
		EngineHost.RunFor(0.1f);
		Assert.True(Logged("Starting dedicated server Multiplayer Level - Bomb Delivery as Host name"));
		MultiplayerManagement mm = MultiplayerManagement.GetInstance();
		Assert.True(mm.isDedicatedServer);
		Assert.Equal("127.0.0.5", mm.networkAddress);
		Assert.Equal(7777, mm.networkPort);
	}

	// J04: the entry screen dresses the first-time character, throbs the campaign button, shows
	// the unseen count, and its buttons load their scenes.
	[Fact]
	public void EntryScreen_ShowsCharacterBadgeAndLoadsScenes() {
		GameManagement gm = BootGame();
		TestLevel.GiveHatPrefabs(gm);
		gm.savedData.chosenHatID = 1;
		gm.savedData.hatIDsUnlocked.AddLast(1);
		BootScenes.BuildEntry();
		EngineHost.RunFor(0.2f);

		GameEntrySceneController entry = GameEntrySceneController.GetInstance();
		Assert.False(entry.introCharactersOptions[0].activeSelf);
		Transform character = entry.introCharactersOptions[1].transform;
		Assert.True(character.gameObject.activeSelf);
		Assert.Equal(1, character.Find("Hat").childCount);
		Assert.Equal(1, character.Find("Cigar").childCount);
		Assert.NotEqual(Vector3.one, entry.campaignButton.transform.localScale);
		Assert.Equal("1", entry.shipBadgeText.text);
		Assert.Equal("Game Entry", gm.setupExitGoesToScene);
		Assert.Equal("Multiplayer Entry", MultiplayerManagement.GetInstance().onlineScene);

		entry.OnSetup();
		EngineHost.Step();
		Assert.Equal("Setup", SceneManager.GetActiveScene().name);
		gm.savedData.hasShownIntro = true;
		entry.StartSinglePlayerLevel();
		EngineHost.Step();
		Assert.Equal("Campaign Level Selection", SceneManager.GetActiveScene().name);
		Assert.True(gm.loadingScreen.gameObject.activeSelf);
	}
}
