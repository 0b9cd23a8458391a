/*
 * Tests for the unlock-code screen, the hat exchange screen and the debug cheat panel. Each test
 * drives the game's components directly, then steps the engine until an asynchronous reply shows.
 * The constructor points the static FastestTimeSender.apiURL at a GameServers instance, and
 * Dispose restores the previous URL. Because that static is shared, every test sees the redirected
 * URL for its whole run. Keypad, CodeScreen and Referee build minimal objects holding only the
 * fields the controllers use. Assertions check visible text, played audio, the last request the
 * server recorded and saved data reloaded from storage.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using DarkTonic.MasterAudio;
using Newtonsoft.Json.Linq;
using Servers;
using UniPasteBoardNamespace;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// The game's web API points at the local server stand-in for each test, and back afterwards.
/// </summary>
public class UnlockTests : GameTest, IDisposable {
	readonly GameServers servers = new GameServers();
	/// <summary>
	/// Captured before the constructor overwrites the static, so Dispose can put back whatever URL
	/// was in place.
	/// </summary>
	readonly string productionURL = FastestTimeSender.apiURL;

	public UnlockTests() {
		FastestTimeSender.apiURL = this.servers.url;
	}

	/// <summary>
	/// Hides the base Dispose with new. It restores the URL, stops the servers, then runs the base
	/// cleanup.
	/// </summary>
	public new void Dispose() {
		FastestTimeSender.apiURL = this.productionURL;
		this.servers.Dispose();
		base.Dispose();
	}

	static Text[] Keypad(Transform parent) {
		// Builds nine keys named "Key 0" to "Key 8". The assertions below show key i enters digit
		// i+1: pressing all nine gives "23456789", and the first eight give "12345678".
		return Enumerable.Range(0, 9).Select(i => BootScenes.Add<Text>("Key " + i, parent)).ToArray();
	}

	static DebugScreenController CodeScreen(UnityAction onInvalid) {
		// Made inactive so the controller starts only after the fields below are assigned, when
		// the screen is activated.
		GameObject screen = BootScenes.Make("Code Screen", null, false);
		DebugScreenController controller = screen.AddComponent<DebugScreenController>();
		controller.codeField = BootScenes.Add<InputField>("Code", screen.transform);
		controller.statusText = BootScenes.Add<Text>("Status", screen.transform);
		controller.buttonTexts = Keypad(screen.transform);
		controller.OnCodeValid = new UnityEvent();
		controller.OnCodeInvalid = new UnityEvent();
		// The callback lets a test count how many times a code was refused.
		controller.OnCodeInvalid.AddListener(onInvalid);
		screen.SetActive(true);
		return controller;
	}

	// J13: the keypad keeps the last 8, Clear empties it, the request carries its checksum and
	// the licence service's refusal is shown; nothing is unlocked.
	[Fact]
	public void UnlockCode_SentWithChecksum_RefusalShown() {
		GameManagement gm = BootGame();
		int refused = 0;
		DebugScreenController screen = CodeScreen(() => refused++);
		// One step lets the screen start; it should then have played the login-required sound.
		EngineHost.Step();
		Assert.Contains("Computer Voice/Login Required", MasterAudio.played);
		foreach (Text key in screen.buttonTexts) {
			screen.CodeButtonPressed(key);
		}
		// Nine presses enter 1 to 9, and only the last eight digits are kept.
		Assert.Equal("23456789", screen.codeField.text);
		screen.ClearCode();
		Assert.Equal("", screen.codeField.text);
		foreach (Text key in screen.buttonTexts.Take(8)) {
			screen.CodeButtonPressed(key);
		}

		screen.CodeAccepted();
		// Waits up to 5 seconds for exactly one refusal from the server.
		Assert.True(EngineHost.RunUntil(() => refused == 1, 5f));
		Assert.Equal("Code not valid", screen.statusText.text);
		Assert.Contains("Computer Voice/Login Rejected", MasterAudio.played);
		JObject request = JObject.Parse(this.servers.lastUnlockRequest);
		Assert.Equal("12345678", (string)request["code"]);
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)request["device_id"]);
		// Rebuilds the checksum from the secret, code, device id and the request's own timestamp.
		// The SHA-1 digest in lowercase hex must match the sent cs field, and the test does not
		// depend on the clock.
		string signed = FastestTimeSender.secret + "12345678" + SystemInfo.deviceUniqueIdentifier + (string)request["timestamp"];
		Assert.Equal(Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(signed))).ToLowerInvariant(), (string)request["cs"]);
		// The timestamp is in Unix seconds and must be within 60 seconds of now.
		Assert.True(Math.Abs(long.Parse((string)request["timestamp"]) - DateTimeOffset.UtcNow.ToUnixTimeSeconds()) < 60);
		Assert.False(gm.savedData.allPlanetsUnlocked);
	}

	// J13: a service that cannot be reached gives "Failure connecting".
	[Fact]
	public void UnlockCode_UnreachableService_ShowsFailureConnecting() {
		GameManagement gm = BootGame();
		// Port 0 lets the OS choose a free port. Stopping the listener leaves nothing there, so
		// the request cannot connect.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		FastestTimeSender.apiURL = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		DebugScreenController screen = CodeScreen(() => { });
		screen.codeField.text = "12345678";
		screen.CodeAccepted();
		Assert.True(EngineHost.RunUntil(() => gm.errorMessageModal.gameObject.activeSelf, 5f));
		Assert.StartsWith("Failure connecting", gm.errorMessageModal.bodyTextUI.text);
		// A connection failure goes to the error modal and leaves the screen's status empty.
		Assert.Equal("", screen.statusText.text);
	}

	// J14: the device's own code arrives from the server and can be copied; bad input is refused;
	// an unknown code fails with the server's reason, another device's code gives a hat once.
	[Fact]
	public void HatExchange_RegisterCopyAndClaim() {
		GameManagement gm = BootGame();
		GameObject screen = BootScenes.Make("Hat Exchange", null, false);
		HatExchangeUIController ui = screen.AddComponent<HatExchangeUIController>();
		ui.codeField = BootScenes.Add<InputField>("Code", screen.transform);
		ui.statusText = BootScenes.Add<Text>("Status", screen.transform);
		ui.buttonTexts = Keypad(screen.transform);
		ui.myCode = BootScenes.Add<Text>("My Code", screen.transform);
		ui.copyButton = BootScenes.Add<Button>("Copy", screen.transform);
		ui.copyButtonText = BootScenes.Add<Text>("Text", ui.copyButton.transform);
		screen.SetActive(true);
		Func<string> error = () => gm.errorMessageModal.bodyTextUI.text;

		// Submitting before the device has its own code is refused at once, without a request.
		ui.CodeAccepted();
		Assert.Equal("Please wait til you have a code first", error());
		// After a little over three seconds the placeholder shows and copying stays disabled until
		// the server answers.
		EngineHost.RunFor(3.1f);
		Assert.Equal("[RETRIEVING...]", ui.myCode.text);
		Assert.False(ui.copyButton.interactable);
		Assert.True(EngineHost.RunUntil(() => ui.myCode.text != "[RETRIEVING...]", 5f));
		string mine = gm.savedData.myHatExchangeCode;
		Assert.Matches("^[0-9]{8}$", mine);
		Assert.Equal(mine, ui.myCode.text);
		ui.CopyCode();
		Assert.Equal(mine, UniPasteBoard.GetClipBoardString());
		Assert.Equal("COPIED", ui.copyButtonText.text);

		ui.codeField.text = "1234";
		ui.CodeAccepted();
		Assert.Equal("Code must be 8 numbers!", error());
		string other = this.servers.RegisterHatCode("another device");
		// Tries 00000000, 00000001 and 00000002. Three candidates guarantee one that differs from
		// both registered codes.
		ui.codeField.text = Enumerable.Range(0, 3).Select(i => i.ToString("D8")).First(c => c != mine && c != other);
		ui.CodeAccepted();
		Assert.True(EngineHost.RunUntil(() => error() == "Unknown code", 5f));

		ui.codeField.text = other;
		ui.CodeAccepted();
		Assert.True(EngineHost.RunUntil(() => !screen.activeSelf, 5f));
		// Reloaded from storage to show the used code was saved, not only held in memory.
		Assert.True(SavedData.Load().hatClaimCodesUsed.ContainsKey(other));
		Assert.Contains(1, gm.savedData.hatIDsUnlocked);
		// Reusing the same code is rejected synchronously, so no wait is needed.
		ui.CodeAccepted();
		Assert.Equal("You have already used this code", error());
	}

	static void Referee() {
		// Created inactive so both win and lose events exist before it starts.
		GamePlayManagement referee = BootScenes.Make("Game Play", null, false).AddComponent<GamePlayManagement>();
		referee.OnThisPlayerWonClient = new UnityEvent();
		referee.OnThisPlayerLostClient = new UnityEvent();
		referee.gameObject.SetActive(true);
	}

	// J15: the debug panel (set up only for builds not for distribution): god mode, unlock and
	// lock all, reset saved data, instant lose and win.
	[Fact]
	public void DebugOptions_CheatsReachTheGame() {
		GameManagement gm = BootGame(false);
		Assert.True(SRDebug.IsInitialized);
		// Registers the scene with an empty setup so LoadScene can resolve it. The following Step
		// applies the load.
		EngineHost.RegisterScene("Multiplayer Level - Bomb Delivery", () => { });
		SceneManager.LoadScene("Multiplayer Level - Bomb Delivery");
		EngineHost.Step();
		SceneInfo level = gm.GetCurrentSceneInfo();
		// Emptying every unlock list means the later win adds no unlocks of its own.
		level.unlockShipIDsOnCompletion = level.unlockBlasterIDsOnCompletion = level.unlockRocketIDsOnCompletion = level.unlockBombIDsOnCompletion = new int[0];
		HelicopterController player = TestLevel.LocalPlayer();
		SceneManagement sceneManagement = SceneManagement.GetInstance();
		// Gives the post-mission modal the goal and result text fields that the round endings
		// write to.
		sceneManagement.multiplayerPostMissionModal = BootScenes.Add<UIMultiplayerPostPostMissionModal>("Post Mission", null);
		sceneManagement.multiplayerPostMissionModal.goalUI = BootScenes.Add<TMPro.TextMeshProUGUI>("Goal", null);
		sceneManagement.multiplayerPostMissionModal.missionAccomplishedTextUI = BootScenes.Add<TMPro.TextMeshProUGUI>("Result", null);

		SROptions.Current.GodModeOn();
		Assert.True(player.entityStats.invulnerable);
		SROptions.Current.UnlockAllItems();
		SROptions.Current.UnlockAllLevels();
		Assert.Contains(1, gm.savedData.bombIDsUnlocked);
		Assert.True(SavedData.Load().allPlanetsUnlocked);
		SROptions.Current.LockAllItems();
		// Locking everything leaves only bomb 0 unlocked.
		Assert.Equal(new[] { 0 }, SavedData.Load().bombIDsUnlocked);
		gm.savedData.name = "Ace";
		SROptions.Current.ResetAllSavedData();
		// Resetting replaces the name with the default "Soldier".
		Assert.Equal("Soldier", gm.savedData.name);
		Assert.False(SavedData.Load().allPlanetsUnlocked);

		// Each round ends once, so each ending gets its own GamePlayManagement.
		Referee();
		SROptions.Current.InstantLoseLevel();
		Assert.True(Logged("You lost!"));
		Assert.Equal("MISSION FAILED", sceneManagement.multiplayerPostMissionModal.missionAccomplishedTextUI.text);
		Referee();
		SROptions.Current.InstantWinLevel();
		Assert.True(Logged("You win!"));
		Assert.Equal("MISSION ACCOMPLISHED", sceneManagement.multiplayerPostMissionModal.missionAccomplishedTextUI.text);
	}
}
