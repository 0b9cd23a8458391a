/*
 * Drives the multiplayer flows end to end through the test engine host: the lobby menu tabs, the
 * level list with LAN hosting and discovery broadcasts, the host list with its version checks and
 * purging, a dedicated server started from command-line arguments, and the scoring and level
 * rotation of the match types. Each test boots the game, registers the scenes it needs through
 * Level and BootScenes, then advances time with EngineHost.Step, RunFor or RunUntil before
 * asserting on singletons such as SceneManagement.GetInstance(). A scene load replaces
 * SceneManagement, so tests capture the instance before a wait and compare it afterwards to detect
 * that the next level loaded. Log output is checked with Logged from the GameTest base class.
 */
using System.Linq;
using System.Text;
using Barebones.MasterServer;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class MultiplayerTests : GameTest {
	/// <summary>
	/// Scene names shared by several tests; they must match the names passed to Level.Register and
	/// the catalogue entries, because LocalPlayerIn compares them against the active scene's name.
	/// </summary>
	const string BombDelivery = "Multiplayer Level - Bomb Delivery";
	const string UpperWorld = "Multiplayer Level - Upper World";

	/// <summary>
	/// Boots the game with a default helicopter prefab, registers the boot scenes and loads "Game
	/// Entry"; the single Step is needed because SceneManager.LoadScene finishes on the next frame,
	/// and callers reach GameEntrySceneController.GetInstance() straight after.
	/// </summary>
	static GameManagement BootToEntry() {
		GameManagement gm = BootGame();
		Level.GiveDefaultHelicopter(gm);
		BootScenes.Register(true);
		SceneManager.LoadScene("Game Entry");
		EngineHost.Step();
		return gm;
	}

	/// <summary>
	/// True only when all three hold: the named scene is active, a SceneManagement exists and it
	/// has a local player. Tests pass it to RunUntil to wait until a launched match has really been
	/// joined, not just loaded.
	/// </summary>
	static bool LocalPlayerIn(string sceneName) {
		return SceneManager.GetActiveScene().name == sceneName && SceneManagement.GetInstance() != null && SceneManagement.GetInstance().localPlayer != null;
	}

	/// <summary>
	/// Takes the first received broadcast, decodes its bytes as UTF-16 (Encoding.Unicode) JSON and
	/// returns the announced scene name; First() throws if nothing has been received yet, so
	/// callers must step time before calling it.
	/// </summary>
	static string Announced(NetworkDiscovery listener) {
		byte[] data = listener.broadcastsReceived.Values.First().broadcastData;
		return JsonConvert.DeserializeObject<MultiplayerDiscoveryBroadcastMessage>(Encoding.Unicode.GetString(data)).sceneName;
	}

	// J10: the find tab is the default and searches; another tab stops it; the name is cut to 10.
	[Fact]
	public void MultiplayerMenu_FindTabSearches_OtherTabStops_NameIsCut() {
		BootToEntry();
		// The menu is built inactive so every button and panel can be wired before it is activated
		// below.
		GameObject menuObject = BootScenes.Make("Multiplayer Menu", null, false);
		MultiplayerMenuController menu = menuObject.AddComponent<MultiplayerMenuController>();
		menu.hostLANGameButtonGO = BootScenes.Add<Button>("Host LAN", menuObject.transform).gameObject;
		menu.hostLANGamePanelGO = BootScenes.Make("Host LAN Panel", menuObject.transform);
		menu.findLANGameButtonGO = BootScenes.Add<Button>("Find LAN", menuObject.transform).gameObject;
		menu.findLANGamePanelGO = BootScenes.Make("Find LAN Panel", menuObject.transform);
		menu.hostInternetGameButtonGO = BootScenes.Add<Button>("Host Internet", menuObject.transform).gameObject;
		menu.hostInternetGamePanelGO = BootScenes.Make("Host Internet Panel", menuObject.transform);
		menu.multiplayerSetupButtonGO = BootScenes.Add<Button>("Setup", menuObject.transform).gameObject;
		menu.multiplayerSetupPanelGO = BootScenes.Make("Setup Panel", menuObject.transform);
		menu.nameUI = BootScenes.Add<InputField>("Name", menuObject.transform);
		menu.buttonActiveColor = Color.green;
		menuObject.SetActive(true);
		// The menu's LAN search is observed through the NetworkDiscovery on the
		// MultiplayerManagement singleton.
		NetworkDiscovery discovery = MultiplayerManagement.GetInstance().GetComponent<NetworkDiscovery>();

		// OnEnabled is called directly; the find tab must be the default, painted with
		// buttonActiveColor, and discovery must run as a client.
		menu.OnEnabled();
		Assert.True(menu.findLANGamePanelGO.activeSelf);
		Assert.False(menu.hostLANGamePanelGO.activeSelf);
		Assert.Equal(Color.green, menu.findLANGameButtonGO.GetComponent<Button>().colors.normalColor);
		Assert.True(discovery.running && discovery.isClient);

		// Leaving the find tab must also stop discovery, not just hide its panel.
		menu.OnMultiplayerSetupTapped();
		Assert.True(menu.multiplayerSetupPanelGO.activeSelf);
		Assert.False(menu.findLANGamePanelGO.activeSelf);
		Assert.False(discovery.running);

		// Worked example: "Helicopter1" has 11 characters and is cut to its first 10,
		// "Helicopter", both in the field and in the saved profile.
		menu.nameUI.text = "Helicopter1";
		menu.OnChangeName();
		Assert.Equal("Helicopter", menu.nameUI.text);
		Assert.Equal("Helicopter", GameManagement.GetInstance().savedData.name);
	}

	// J11: the level list shows each level's location; the chosen level is hosted on the LAN and
	// announced; at the end the host picks the next level from the result screen's list.
	[Fact]
	public void SceneList_HostsChosenLevelOnLAN_AndHostPicksNextLevel() {
		GameManagement gm = BootToEntry();
		// The catalogue becomes exactly two levels: the existing first entry and an Upper World
		// entry whose 2 green and 2 red slots give the "2 v 2" text checked below. Empty star and
		// unlock arrays are given rather than left null.
		gm.multiplayerSceneInfos = new[] { gm.multiplayerSceneInfos[0], new SceneInfo { sceneName = UpperWorld, scriptResourceName = "MultiplayerBombDeliveryScript", sceneVersion = 1, maxGreenPlayers = 2, maxRedPlayers = 2, stars = new StarInfo[0],
			unlockShipIDsOnCompletion = new int[0], unlockBlasterIDsOnCompletion = new int[0], unlockRocketIDsOnCompletion = new int[0], unlockBombIDsOnCompletion = new int[0] } };
		Level.Register(BombDelivery, UpperWorld);
		GameEntrySceneController.GetInstance().hostNameInputField.text = "Ann";
		// The list is built unparented; the Step lets it fill itself from the catalogue.
		SceneListController list = Level.SceneList(null);
		EngineHost.Step();
		SceneListItem[] items = list.GetComponentsInChildren<SceneListItem>();
		Assert.Equal(new[] { BombDelivery, UpperWorld }, items.Select(item => item.sceneName));
		Assert.Equal("Bomb Canyon", items[0].locationNameUI.text);
		Assert.Equal("2 v 2", items[1].playersUI.text);
		Assert.True(items[0].selectionUI.activeSelf);
		// A separate client-side NetworkDiscovery captures the host's broadcasts;
		// DontDestroyOnLoad keeps it alive through the scene changes the launches cause.
		NetworkDiscovery listener = BootScenes.Make("LAN Listener").AddComponent<NetworkDiscovery>();
		Object.DontDestroyOnLoad(listener.gameObject);
		listener.Initialize();
		listener.StartAsClient();

		// Selecting the second item and launching on the LAN must host Upper World rather than the
		// default first item.
		items[1].OnTapped();
		list.OnLANLaunch();
		Assert.True(EngineHost.RunUntil(() => LocalPlayerIn(UpperWorld), 2f));
		// One more step so a broadcast has arrived before Announced reads it.
		EngineHost.Step();
		Assert.Equal(UpperWorld, Announced(listener));

		// Team 1's win ends the match and opens the multiplayer result modal, whose own level list
		// the host uses to pick Bomb Delivery.
		GamePlayManagement.GetInstance().OnGameOver(1);
		UIMultiplayerPostPostMissionModal modal = SceneManagement.GetInstance().multiplayerPostMissionModal;
		EngineHost.Step();
		modal.sceneListController.GetComponentsInChildren<SceneListItem>()[0].OnTapped();
		modal.OnRightButtonTapped();
		// GoToNextLevel is called directly, so the test does not wait for the timed move on.
		MultiplayerManagement.GetInstance().GoToNextLevel();
		Assert.True(EngineHost.RunUntil(() => LocalPlayerIn(BombDelivery), 2f));
		// The extra 1.1 s lets the listener receive a broadcast carrying the new scene name.
		EngineHost.RunFor(1.1f);
		Assert.Equal(BombDelivery, Announced(listener));
	}

	// J12: a LAN host and an internet match show with their players under the two headers; Launch
	// refuses a missing map, an older or a newer copy, else joins; a silent LAN host is purged.
	[Fact]
	public void HostList_ShowsHosts_ChecksVersionOnLaunch_AndPurgesSilentHost() {
		BootToEntry();
		// A second NetworkDiscovery started as server plays a remote LAN host announcing Bomb
		// Delivery, version 1, with 1 of 8 players.
		NetworkDiscovery remote = BootScenes.Make("Remote Host").AddComponent<NetworkDiscovery>();
		remote.broadcastData = JsonConvert.SerializeObject(new MultiplayerDiscoveryBroadcastMessage { name = "Ann", sceneName = BombDelivery, sceneVersion = 1, numPlayers = 1, maxPlayers = 8 });
		remote.Initialize();
		remote.StartAsServer();
		// The internet match carries the same JSON message as its match name, here with scene
		// version 2; the empty callback ignores the creation result.
		string match = JsonConvert.SerializeObject(new MultiplayerDiscoveryBroadcastMessage { name = "Bob", sceneName = BombDelivery, sceneVersion = 2 });
		BootScenes.Make("Remote Server").AddComponent<NetworkMatch>().CreateMatch(match, 4, true, "", "127.0.0.2", "127.0.0.2", 0, 0, (ok, info, data) => { });

		// One search covers both LAN discovery and the internet match list; a second of time lets
		// both report.
		GameEntrySceneController.GetInstance().StartFindingMatches();
		EngineHost.RunFor(1f);
		HostListController hostList = GameEntrySceneController.GetInstance().hostListController;
		// Passing true includes inactive children, so hidden headers and rows are counted too.
		Assert.Equal(new[] { "LOCAL MATCHES", "INTERNET MATCHES" }, hostList.GetComponentsInChildren<HostListHeader>(true).Select(header => header.titleUI.text));
		HostListItem[] rows = hostList.GetComponentsInChildren<HostListItem>(true);
		Assert.Equal(new[] { "Ann", "Bob" }, rows.Select(row => row.hostNameUI.text));
		Assert.Equal("1 of 8 Players", rows[0].playersUI.text);
		Assert.NotNull(rows[1].matchInfoSnapshot);

		// Bob's match announces version 2, newer than the local copy, so launching is refused;
		// dropping the row to version 0 makes the host's copy the older one; an unknown scene name
		// is refused as a missing map.
		rows[1].Launch();
		Assert.True(Logged("You are running an older copy"));
		rows[1].sceneVersion = 0;
		rows[1].Launch();
		Assert.True(Logged("The host is running an old copy"));
		rows[1].sceneNameUI.text = "Moon Base";
		rows[1].Launch();
		Assert.True(Logged("You don't have this map"));

		// Once the remote stops broadcasting, 13 s is enough for its row to be purged, leaving
		// only the internet match.
		remote.StopBroadcast();
		EngineHost.RunFor(13f);
		Assert.Equal(new[] { "Bob" }, hostList.GetComponentsInChildren<HostListItem>(true).Select(row => row.hostNameUI.text));
		// rows is still the array captured before the purge, so rows[0] is the LAN row; its launch
		// logs a join on port 7777.
		rows[0].Launch();
		Assert.True(Logged("Joining " + BombDelivery + " at 127.0.0.1:7777"));
	}

	// J03 server half + J25's server branch: a Linux player starts the level named on the command
	// line as a dedicated server once the master server answers; after a bomb-delivery match (whose
	// result Rpc runs on clients only), at game over and when a goat is delivered it moves on; a
	// player then joins.
	[Fact]
	public void DedicatedServer_StartsNamedLevel_GoesToNextLevel_AndAPlayerJoins() {
		GameManagement gm = BootGame();
		Level.GiveDefaultHelicopter(gm);
		Level.Register(BombDelivery, root => root.AddComponent<MultiplayerLevelNotRocketLeague>());
		BootScenes.Register(true);
		// Poses as a Linux player with launch arguments that name the scene and the port; the
		// pre-entry scene reads these to start a dedicated server.
		EngineHost.platform = RuntimePlatform.LinuxPlayer;
		EngineHost.commandLineArgs = new[] { "-msfLoadScene", BombDelivery, "-msfAssignedPort", "7780" };
		SceneManager.LoadScene("Game Pre Entry");
		EngineHost.Step();
		// The server starts only after the master server connection answers, so connecting here is
		// what lets the named scene load within 0.5 s.
		Msf.Connection.Connect();
		EngineHost.RunFor(0.5f);
		Assert.Equal(BombDelivery, SceneManager.GetActiveScene().name);
		// A dedicated server runs the server side only, with no local client.
		Assert.True(NetworkServer.active && !NetworkClient.active);
		Assert.Equal(7780, MultiplayerManagement.GetInstance().networkPort);

		SceneManagement before = SceneManagement.GetInstance();
		// Three bombs against team 2 end the match; 13.5 s later a new level has loaded, and "You
		// win!" is never logged because the result Rpc does not run on a server.
		for (int i = 0; i < 3; i++) {
			Object.FindObjectOfType<MultiplayerLevelNotRocketLeague>().OnBombDeliveredAgainstTeam(2);
		}
		EngineHost.RunFor(13.5f);
		Assert.NotSame(before, SceneManagement.GetInstance());
		Assert.False(Logged("You win!"));

		before = SceneManagement.GetInstance();
		// With the second argument false, the move on comes between 7.5 s and 8.5 s after game
		// over, as the two checks below bound it.
		GamePlayManagement.GetInstance().OnGameOver(1, false);
		EngineHost.RunFor(7.5f);
		Assert.Same(before, SceneManagement.GetInstance());
		EngineHost.RunFor(1f);
		Assert.NotSame(before, SceneManagement.GetInstance());

		before = SceneManagement.GetInstance();
		// A delivered goat also moves on within 8.5 s.
		GamePlayManagement.GetInstance().OnGoatDelivered();
		EngineHost.RunFor(8.5f);
		Assert.NotSame(before, SceneManagement.GetInstance());

		// The joining player takes its name from the saved profile.
		gm.savedData.name = "Bob";
		MultiplayerManagement.GetInstance().StartJoinLan(BombDelivery, "127.0.0.1", 7780);
		// In one process the joining client's player is the server's object, owned by a remote connection.
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<HelicopterController>() != null, 2f));
		EngineHost.Step();
		// The only helicopter is the joined player's; it carries the profile's name and is
		// recorded on team 1.
		Assert.Equal("Bob", Object.FindObjectsOfType<HelicopterController>().Single().name);
		Assert.Equal("Bob", SceneManagement.GetInstance().GetTeamByTeamID(1).playerIdToPlayers.Values.Single().name);
	}

	// J76: each bomb against a side takes a point off its HUD score; at 0 the other side wins a
	// second later, and the next level follows 12 s after.
	[Fact]
	public void BombDeliveryMatch_ScoresToWinner_ThenNextLevel() {
		GameManagement gm = BootGame();
		Level.GiveDefaultHelicopter(gm);
		Level.Register(BombDelivery, root => root.AddComponent<MultiplayerLevelNotRocketLeague>());
		// Hosting straight from here skips the entry screen; the level script comes from the
		// registration above.
		MultiplayerManagement.GetInstance().StartHostLAN(BombDelivery, "Ann");
		Assert.True(EngineHost.RunUntil(() => LocalPlayerIn(BombDelivery), 2f));
		StandardHeliControlHUDController hud = StandardHeliControlHUDController.GetInstance();
		MultiplayerLevelNotRocketLeague level = Object.FindObjectOfType<MultiplayerLevelNotRocketLeague>();
		// The bomb-delivery level shows the right score and hides the release button.
		Assert.True(hud.rightScoreText.gameObject.activeSelf);
		Assert.False(hud.entityReleaseButton.activeSelf);

		// Four bombs against team 2 drain the right score to 0 while the left score stays at 3.
		for (int i = 0; i < 4; i++) {
			level.OnBombDeliveredAgainstTeam(2);
		}
		EngineHost.Step();
		Assert.Equal("0", hud.rightScoreText.text);
		Assert.Equal("3", hud.leftScoreText.text);
		// The win is logged only after about a second, not on the step that emptied the score.
		EngineHost.RunFor(1.1f);
		Assert.True(Logged("You win!"));
		SceneManagement before = SceneManagement.GetInstance();
		EngineHost.RunFor(12f);
		Assert.NotSame(before, SceneManagement.GetInstance());
	}

	// J77: the upper-world-only level tints the HUD buttons.
	[Fact]
	public void UpperWorldOnlyLevel_TintsHudButtons() {
		BootGame();
		// Build runs this callback while Scene Management is still inactive, so buttonColor is set
		// before the level script starts and tints the HUD.
		Level.Build(root => root.AddComponent<MultiplayerLevelUpperWorldOnly>().buttonColor = Color.red);
		EngineHost.Step();
		Assert.Equal(Color.red, StandardHeliControlHUDController.GetInstance().bombButton.GetComponent<Image>().color);
	}

	// J78: the HUD shows each base's lives; a fallen base makes the other team the winner at once
	// (its event), the result screens follow 5 s later and the next level 12 s after that.
	[Fact]
	public void TwoWayNukeTruckMatch_BaseFalls_OtherTeamWins_ThenNextLevel() {
		GameManagement gm = BootGame();
		Level.GiveDefaultHelicopter(gm);
		// The base prefabs exist before the level and are bound to the two teams inside the
		// callback, before Scene Management becomes active.
		GameObject greenBase = BootScenes.Prefab<BaseControl>("Green Base", b => b.team = 1);
		GameObject redBase = BootScenes.Prefab<BaseControl>("Red Base", b => b.team = 2);
		// Counts OnGreenTeamWonClient firings to prove the win event fires exactly once.
		int greenWins = 0;
		Level.Register(BombDelivery, root => {
			TwoWayNukeTruckMultiplayerSceneManagement match = root.AddComponent<TwoWayNukeTruckMultiplayerSceneManagement>();
			match.showScore = true;
			match.OnGreenTeamWonClient.AddListener(() => greenWins++);
			SceneManagement sm = root.GetComponent<SceneManagement>();
			sm.teams[0].baseControl = greenBase.GetComponent<BaseControl>();
			sm.teams[1].baseControl = redBase.GetComponent<BaseControl>();
		});
		MultiplayerManagement.GetInstance().StartHostLAN(BombDelivery, "Ann");
		Assert.True(EngineHost.RunUntil(() => LocalPlayerIn(BombDelivery), 2f));
		StandardHeliControlHUDController hud = StandardHeliControlHUDController.GetInstance();
		Assert.True(hud.leftScoreText.gameObject.activeSelf);
		// Green's base lives appear on the left score after one step.
		greenBase.GetComponent<BaseControl>().baseLives = 2;
		EngineHost.Step();
		Assert.Equal("2", hud.leftScoreText.text);

		TwoWayNukeTruckMultiplayerSceneManagement level = Object.FindObjectOfType<TwoWayNukeTruckMultiplayerSceneManagement>();
		// The bomb against a red base with no lives left ends the match for green; the later nuke
		// truck at green's base must not change or repeat the result.
		redBase.GetComponent<BaseControl>().baseLives = 0;
		level.OnBombDeliveredAgainstTeam(redBase.GetComponent<BaseControl>());
		level.OnEnemyNukeTruckArrived(greenBase.GetComponent<BaseControl>());
		Assert.Equal(1, greenWins);
		Assert.True(GamePlayManagement.GetInstance().IsGameOver());
		// The result screens are delayed, so nothing is logged until 5 s have passed.
		Assert.False(Logged("You win!"));
		EngineHost.RunFor(5.1f);
		Assert.True(Logged("You win!"));
		SceneManagement before = SceneManagement.GetInstance();
		EngineHost.RunFor(12f);
		Assert.NotSame(before, SceneManagement.GetInstance());
	}
}
