using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's NetworkManager. Every mission, single player included, runs as a match: single
/// player is an offline host, LAN games are announced with NetworkDiscovery and internet games go
/// through the match list. A joining client sends its loadout in a JoinMessage.
/// </summary>
[RequireComponent(typeof(NetworkDiscovery))]
public class MultiplayerManagement : NetworkManager {
	[HideInInspector]
	public bool isDedicatedServer;

	private static MultiplayerManagement instance;
	private NetworkDiscovery discovery;
	private bool singlePlayerMode;
	private bool isFindingMatches;
	private float nextMatchListTime;
	private string nextLevel;
	private string hostName;
	// The scene load the local player was asked for in: a host's client hears both OnClientConnect
	// and OnClientSceneChanged for its first scene, and must ask only once.
	private Scene playerRequestedInScene;

	void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(this.gameObject);
		}
		this.discovery = this.GetComponent<NetworkDiscovery>();
		this.autoCreatePlayer = false;
	}

	public static MultiplayerManagement GetInstance() {
		return instance;
	}

	public bool IsSinglePlayerMode() {
		return this.singlePlayerMode;
	}

	/////////////////
	///////////////// STARTING AND JOINING
	/////////////////

	public void StartOfflineMatch(string sceneName) {
		Debug.Log("Starting offline match " + sceneName);
		this.singlePlayerMode = true;
		this.StartHostOn(sceneName);
	}

	public void StartHostLAN(string sceneName, string hostName) {
		Debug.Log("Hosting LAN match " + sceneName + " as " + hostName);
		this.singlePlayerMode = false;
		this.hostName = hostName;
		this.StopBroadcasting();
		this.StartHostOn(sceneName);
		this.discovery.broadcastData = this.BuildBroadcastData(sceneName);
		this.discovery.Initialize();
		this.discovery.StartAsServer();
	}

	public void StartDedicatedServer(string sceneName, string hostName) {
		Debug.Log("Starting dedicated server " + sceneName + " as " + hostName);
		this.singlePlayerMode = false;
		this.hostName = hostName;
		this.onlineScene = sceneName;
		this.StartServer();
		this.StartMatchMaker();
		// The match list carries only a name, so the name is the same announcement a LAN host
		// broadcasts: host name, scene and scene version for the joining player's checks.
		this.matchMaker.CreateMatch(this.BuildBroadcastData(sceneName), (uint)this.maxConnections, true, string.Empty, this.networkAddress, this.networkAddress, 0, 0, this.OnDedicatedMatchCreated);
	}

	void OnDedicatedMatchCreated(bool success, string extendedInfo, MatchInfo matchInfo) {
		if (!success) {
			Debug.LogError("Could not list the server: " + extendedInfo);
			return;
		}
		this.matchInfo = matchInfo;
		this.matchInfo.port = this.networkPort;
	}

	public void StartJoinLan(string sceneName, string hostAddress, int hostPort) {
		this.StartJoin(sceneName, hostAddress, hostPort);
	}

	public void StartJoinInternet(string sceneName, string hostAddress, int hostPort) {
		this.StartJoin(sceneName, hostAddress, hostPort);
	}

	void StartJoin(string sceneName, string hostAddress, int hostPort) {
		Debug.Log("Joining " + sceneName + " at " + hostAddress + ":" + hostPort);
		this.singlePlayerMode = false;
		this.StopBroadcasting();
		this.networkAddress = hostAddress;
		this.networkPort = hostPort;
		this.StartClient();
	}

	void StartHostOn(string sceneName) {
		this.onlineScene = sceneName;
		this.StartHost();
		// Restarting the level that is already loaded still has to load it again.
		if (SceneManager.GetActiveScene().name == sceneName) {
			this.ServerChangeScene(sceneName);
		}
	}

	public void CancelLoadingMatch() {
		Debug.Log("Cancel loading match");
		this.StopBroadcasting();
		if (NetworkServer.active) {
			this.StopHost();
		} else {
			this.StopClient();
		}
		GameManagement.GetInstance().HideLoadingScreen();
	}

	/////////////////
	///////////////// FINDING MATCHES
	/////////////////

	public void StartFindMatches() {
		this.StopBroadcasting();
		this.isFindingMatches = true;
		this.discovery.Initialize();
		this.discovery.StartAsClient();
		this.StartMatchMaker();
		this.nextMatchListTime = Time.time;
	}

	public void StopBroadcasting() {
		this.isFindingMatches = false;
		if (this.discovery.running) {
			this.discovery.StopBroadcast();
		}
	}

	string BuildBroadcastData(string sceneName) {
		MultiplayerDiscoveryBroadcastMessage message = new MultiplayerDiscoveryBroadcastMessage();
		message.name = this.hostName;
		message.sceneName = sceneName;
		SceneInfo sceneInfo = GameManagement.GetInstance().SceneNameToSceneInfo(sceneName);
		message.sceneVersion = sceneInfo != null ? sceneInfo.sceneVersion : -1;
		message.maxPlayers = this.maxConnections;
		message.numPlayers = this.numPlayers;
		return JsonConvert.SerializeObject(message);
	}

	/// <summary>
	/// Hosts heard on the LAN are handed to the entry screen's host list, which drops the ones
	/// that stop announcing themselves.
	/// </summary>
	void Update() {
		if (!this.isFindingMatches) {
			return;
		}
		// The internet list is asked for again well before the host list drops unheard rows.
		if (Time.time >= this.nextMatchListTime) {
			this.nextMatchListTime = Time.time + 5f;
			this.matchMaker.ListMatches(0, 20, string.Empty, true, 0, 0, this.OnInternetMatchList);
		}
		if (this.discovery.broadcastsReceived == null || this.discovery.broadcastsReceived.Count == 0) {
			return;
		}
		HostListController hostList = GameEntrySceneController.GetInstance().hostListController;
		foreach (NetworkBroadcastResult result in this.discovery.broadcastsReceived.Values) {
			MultiplayerDiscoveryBroadcastMessage message = JsonConvert.DeserializeObject<MultiplayerDiscoveryBroadcastMessage>(System.Text.Encoding.Unicode.GetString(result.broadcastData));
			hostList.AddHostListItem(message.name, message.sceneName, message.sceneVersion, result.serverAddress, this.networkPort, message.numPlayers, message.maxPlayers);
		}
		this.discovery.broadcastsReceived.Clear();
		hostList.Flush();
	}

	void OnInternetMatchList(bool success, string extendedInfo, List<MatchInfoSnapshot> matches) {
		if (!success || !this.isFindingMatches) {
			return;
		}
		HostListController hostList = GameEntrySceneController.GetInstance().hostListController;
		foreach (MatchInfoSnapshot match in matches) {
			string address = match.directConnectInfos.Count > 0 ? match.directConnectInfos[0].publicAddress : this.networkAddress;
			MultiplayerDiscoveryBroadcastMessage message = JsonConvert.DeserializeObject<MultiplayerDiscoveryBroadcastMessage>(match.name);
			hostList.AddInternetHostListItem(message.name, address, this.networkPort, message.sceneName, message.sceneVersion, match.currentSize, match.maxSize, match);
		}
		hostList.Flush();
	}

	/////////////////
	///////////////// PLAYERS
	/////////////////

	public override void OnClientConnect(NetworkConnection conn) {
		this.AddLocalPlayer(conn);
	}

	public override void OnClientSceneChanged(NetworkConnection conn) {
		this.AddLocalPlayer(conn);
	}

	void AddLocalPlayer(NetworkConnection conn) {
		if (!conn.isReady) {
			ClientScene.Ready(conn);
		}
		foreach (PlayerController player in ClientScene.localPlayers) {
			if (player.gameObject != null) {
				return;
			}
		}
		if (SceneManager.GetActiveScene() == this.playerRequestedInScene) {
			return;
		}
		this.playerRequestedInScene = SceneManager.GetActiveScene();
		ClientScene.AddPlayer(conn, 0, this.BuildJoinMessage());
	}

	JoinMessage BuildJoinMessage() {
		SavedData savedData = GameManagement.GetInstance().savedData;
		int shipID = this.singlePlayerMode ? savedData.chosenCampaignShipID : savedData.chosenMultiplayerShipID;
		JoinMessage message = new JoinMessage();
		message.prefabName = string.Empty;
		message.playerName = savedData.name;
		message.hatID = savedData.chosenHatID;
		message.helicopterBodyID = shipID;
		message.blasterIDs = savedData.GetBlasterIDs(shipID).ToArray();
		message.rocketIDs = savedData.GetRocketIDs(shipID).ToArray();
		message.bombIDs = savedData.GetBombIDs(shipID).ToArray();
		return message;
	}

	/// <summary>
	/// The joining player goes to the team with the fewest players that still has room, at a
	/// random spawn of its current checkpoint, flying the ship and hat it sent.
	/// </summary>
	public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader) {
		JoinMessage message = new JoinMessage();
		message.Deserialize(extraMessageReader);

		Team team = null;
		foreach (Team candidate in SceneManagement.GetInstance().teams) {
			if (candidate.playerIdToPlayers.Count < candidate.maxTeamSize && (team == null || candidate.playerIdToPlayers.Count < team.playerIdToPlayers.Count)) {
				team = candidate;
			}
		}
		if (team == null) {
			Debug.LogError("No room for player " + message.playerName);
			return;
		}

		ShipInfo shipInfo = GameManagement.GetInstance().GetShipInfo(message.helicopterBodyID);
		HelicopterController prefab = shipInfo != null && shipInfo.controllerPrefab != null ? shipInfo.controllerPrefab : GameManagement.GetInstance().defaultHelicopterPrefab;
		Spawn spawn = team.GetARandomSpawn();
		HelicopterController player = spawn != null ? Instantiate(prefab, spawn.transform.position, Quaternion.identity) : Instantiate(prefab);
		player.name = message.playerName;
		HelicopterBody body = player.helicopterBody != null ? player.helicopterBody : shipInfo.bodyPrefab;
		player.init(true, conn.connectionId, team.teamID, team, message.helicopterBodyID, message.hatID, body.facingRightAngle);
		// The first slot of each kind is the one flown; no place is named for more.
		GameManagement gameManagement = GameManagement.GetInstance();
		BlasterInfo blasterInfo = gameManagement.GetBlasterInfo(this.FirstSlot(message.blasterIDs));
		ShootingController shootingController = player.GetComponent<ShootingController>();
		if (shootingController != null && blasterInfo != null) {
			shootingController.SetCurrentBlasterInfo(blasterInfo);
		}
		player.rocketInfo = gameManagement.GetRocketInfo(this.FirstSlot(message.rocketIDs));
		player.bombInfo = gameManagement.GetBombInfo(this.FirstSlot(message.bombIDs));
		NetworkServer.AddPlayerForConnection(conn, player.gameObject, playerControllerId);
	}

	int FirstSlot(int[] ids) {
		return ids.Length > 0 ? ids[0] : -1;
	}

	/////////////////
	///////////////// LEVELS
	/////////////////

	public void SetNextLevel(string sceneName) {
		this.nextLevel = sceneName;
	}

	/// <summary>
	/// Without a chosen next level the match moves on to the next playable multiplayer scene,
	/// wrapping round to the first.
	/// </summary>
	public void GoToNextLevel() {
		string sceneName = this.nextLevel;
		if (sceneName == null) {
			SceneInfo[] sceneInfos = GameManagement.GetInstance().multiplayerSceneInfos;
			int current = System.Array.FindIndex(sceneInfos, info => info.sceneName == SceneManager.GetActiveScene().name);
			for (int i = 1; i <= sceneInfos.Length && sceneName == null; i++) {
				SceneInfo candidate = sceneInfos[(current + i + sceneInfos.Length) % sceneInfos.Length];
				if (candidate.isPlayable) {
					sceneName = candidate.sceneName;
				}
			}
		}
		this.nextLevel = null;
		Debug.Log("Going to next level " + sceneName);
		if (this.discovery.running && this.discovery.isServer) {
			this.discovery.StopBroadcast();
			this.discovery.broadcastData = this.BuildBroadcastData(sceneName);
			this.discovery.Initialize();
			this.discovery.StartAsServer();
		}
		this.ServerChangeScene(sceneName);
	}

	public void NotifyOfGameOver() {
		Debug.Log("Match over in " + SceneManager.GetActiveScene().name);
	}
}
