// Stand-in for UNet's NetworkManager: host/server/client start and stop in one process, scene changes through SceneManager, and UNet's virtual callbacks.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking {
	public class NetworkManager : MonoBehaviour {
		public string networkAddress = "localhost";
		public int networkPort = 7777;
		public bool dontDestroyOnLoad = true;
		public GameObject playerPrefab;
		public bool autoCreatePlayer = true;
		public string offlineScene = "";
		public string onlineScene = "";
		public int maxConnections = 4;

		[NonSerialized] public NetworkClient client;
		[NonSerialized] public NetworkMatch matchMaker;
		[NonSerialized] public MatchInfo matchInfo;

		public static NetworkManager singleton;
		public static string networkSceneName = "";

		// The scene a ServerChangeScene is loading, and the local client's Connect held back until it has loaded.
		static string s_LoadingScene;
		static NetworkConnection s_ClientReadyConnection;
		[NonSerialized] bool clientLoadedScene;

		public int numPlayers {
			get {
				int count = 0;
				foreach (NetworkConnection conn in NetworkServer.connections) {
					foreach (PlayerController player in conn.playerControllers) {
						if (player.IsValid && player.gameObject != null) {
							count++;
						}
					}
				}
				return count;
			}
		}

		void Awake() {
			this.InitializeSingleton();
		}

		void InitializeSingleton() {
			if (singleton != null && ReferenceEquals(singleton, this)) {
				return;
			}
			if (this.dontDestroyOnLoad) {
				if (singleton != null) {
					Debug.Log("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will not be used.");
					Object.Destroy(this.gameObject);
					return;
				}
				singleton = this;
				Object.DontDestroyOnLoad(this.gameObject);
			} else {
				singleton = this;
			}
		}

		public bool IsClientConnected() {
			return this.client != null && this.client.isConnected;
		}

		public NetworkClient StartHost() {
			this.OnStartHost();
			if (this.StartServer()) {
				NetworkClient localClient = this.ConnectLocalClient();
				this.OnStartClient(localClient);
				return localClient;
			}
			return null;
		}

		public bool StartServer() {
			if (singleton == null) {
				this.InitializeSingleton();
			}
			if (!NetworkServer.Listen(this.networkPort)) {
				Debug.LogError("StartServer listen failed.");
				return false;
			}
			this.RegisterServerMessages();
			this.OnStartServer();
			string loadedSceneName = SceneManager.GetActiveScene().name;
			if (!string.IsNullOrEmpty(this.onlineScene) && this.onlineScene != loadedSceneName && this.onlineScene != this.offlineScene) {
				this.ServerChangeScene(this.onlineScene);
			} else {
				NetworkServer.SpawnObjects();
			}
			return true;
		}

		public NetworkClient StartClient() {
			return this.StartClient(null);
		}

		public NetworkClient StartClient(MatchInfo info) {
			if (singleton == null) {
				this.InitializeSingleton();
			}
			if (info != null) {
				this.matchInfo = info;
				this.networkAddress = info.address;
				this.networkPort = info.port;
			}
			if (string.IsNullOrEmpty(this.networkAddress)) {
				Debug.LogError("Must set the Network Address field in the manager");
				return null;
			}
			this.clientLoadedScene = false;
			this.client = new NetworkClient();
			this.RegisterClientMessages(this.client);
			this.client.Connect(this.networkAddress, this.networkPort);
			this.OnStartClient(this.client);
			return this.client;
		}

		NetworkClient ConnectLocalClient() {
			this.networkAddress = "localhost";
			this.clientLoadedScene = false;
			this.client = new NetworkClient();
			this.RegisterClientMessages(this.client);
			this.client.ConnectLocal();
			return this.client;
		}

		public void StopHost() {
			this.OnStopHost();
			this.StopServer();
			this.StopClient();
		}

		public void StopServer() {
			if (!NetworkServer.active) {
				return;
			}
			this.OnStopServer();
			NetworkServer.Shutdown();
			this.StopMatchMaker();
			if (!string.IsNullOrEmpty(this.offlineScene)) {
				this.ServerChangeScene(this.offlineScene);
			}
		}

		public void StopClient() {
			this.OnStopClient();
			if (this.client != null) {
				this.client.Disconnect();
				this.client.Shutdown();
				this.client = null;
			}
			s_ClientReadyConnection = null;
			this.clientLoadedScene = false;
			this.StopMatchMaker();
			if (!string.IsNullOrEmpty(this.offlineScene) && s_LoadingScene != this.offlineScene && SceneManager.GetActiveScene().name != this.offlineScene) {
				s_LoadingScene = this.offlineScene;
				SceneManager.LoadScene(this.offlineScene);
			}
		}

		// Loads the scene through SceneManager; once it has loaded (next frame), the server spawns its
		// network objects and OnServerSceneChanged / OnClientSceneChanged run.
		public virtual void ServerChangeScene(string newSceneName) {
			if (string.IsNullOrEmpty(newSceneName)) {
				Debug.LogError("ServerChangeScene empty scene name");
				return;
			}
			NetworkServer.SetAllClientsNotReady();
			networkSceneName = newSceneName;
			s_LoadingScene = newSceneName;
			// Uses LoadScene, which completes on the next frame, instead of UNet's LoadSceneAsync.
			// No Scene message is sent, so only this process changes scene, and OnSceneLoaded then
			// completes the change.
			SceneManager.LoadScene(newSceneName);
		}

		internal static void OnSceneLoaded(string sceneName) {
			NetworkManager manager = singleton;
			if (s_LoadingScene != null && s_LoadingScene == sceneName) {
				// Connects queued while loading are handled first (the host's own client is held back),
				// so the order is UNet's: OnServerConnect, OnServerSceneChanged, OnClientConnect, OnClientSceneChanged.
				UNetRuntime.Pump();
				s_LoadingScene = null;
				if (manager != null) {
					manager.FinishLoadScene();
					return;
				}
			}
			if (NetworkServer.active) {
				NetworkServer.SpawnObjects();
			}
		}

		void FinishLoadScene() {
			if (NetworkServer.active) {
				NetworkServer.SpawnObjects();
				this.OnServerSceneChanged(networkSceneName);
			}
			if (s_ClientReadyConnection != null) {
				NetworkConnection conn = s_ClientReadyConnection;
				s_ClientReadyConnection = null;
				this.clientLoadedScene = true;
				this.OnClientConnect(conn);
				UNetRuntime.Pump();
			}
			if (this.IsClientConnected()) {
				this.clientLoadedScene = true;
				this.OnClientSceneChanged(this.client.connection);
			}
			// The host's own client reaches its server at once in UNet, so the player it adds here
			// exists before the new scene's objects Start.
			UNetRuntime.Pump();
		}

		public void StartMatchMaker() {
			if (this.matchMaker == null) {
				this.matchMaker = this.gameObject.AddComponent<NetworkMatch>();
			}
		}

		public void StopMatchMaker() {
			if (this.matchMaker != null) {
				Object.Destroy(this.matchMaker);
				this.matchMaker = null;
			}
			this.matchInfo = null;
		}

		void RegisterServerMessages() {
			NetworkServer.RegisterHandler(MsgType.Connect, msg => this.OnServerConnect(msg.conn));
			NetworkServer.RegisterHandler(MsgType.Disconnect, msg => this.OnServerDisconnect(msg.conn));
			NetworkServer.RegisterHandler(MsgType.Ready, msg => this.OnServerReady(msg.conn));
			NetworkServer.RegisterHandler(MsgType.AddPlayer, this.OnServerAddPlayerMessageInternal);
			NetworkServer.RegisterHandler(MsgType.RemovePlayer, this.OnServerRemovePlayerMessageInternal);
			NetworkServer.RegisterHandler(MsgType.Error, msg => this.OnServerError(msg.conn, msg.reader.ReadUInt16()));
		}

		/// <summary>
		/// Unlike UNet, no MsgType.Scene handler is registered, since this stub's MsgType has no
		/// Scene message.
		/// </summary>
		void RegisterClientMessages(NetworkClient client) {
			client.RegisterHandler(MsgType.Connect, this.OnClientConnectInternal);
			client.RegisterHandler(MsgType.Disconnect, msg => this.OnClientDisconnect(msg.conn));
			client.RegisterHandler(MsgType.NotReady, msg => this.OnClientNotReady(msg.conn));
			client.RegisterHandler(MsgType.Error, msg => this.OnClientError(msg.conn, msg.reader.ReadUInt16()));
		}

		void OnClientConnectInternal(NetworkMessage netMsg) {
			// Defers only when a host is mid-load. UNet defers on any client whose loaded scene is
			// not yet onlineScene.
			if (s_LoadingScene != null && NetworkServer.active) {
				// The host is loading the online scene: the client connects once it has loaded.
				s_ClientReadyConnection = netMsg.conn;
			} else {
				this.OnClientConnect(netMsg.conn);
			}
		}

		void OnServerAddPlayerMessageInternal(NetworkMessage netMsg) {
			AddPlayerMessage msg = netMsg.ReadMessage<AddPlayerMessage>();
			if (msg.msgSize != 0) {
				this.OnServerAddPlayer(netMsg.conn, msg.playerControllerId, new NetworkReader(msg.msgData));
			} else {
				this.OnServerAddPlayer(netMsg.conn, msg.playerControllerId);
			}
		}

		void OnServerRemovePlayerMessageInternal(NetworkMessage netMsg) {
			RemovePlayerMessage msg = netMsg.ReadMessage<RemovePlayerMessage>();
			PlayerController player = netMsg.conn.GetPlayerController(msg.playerControllerId);
			this.OnServerRemovePlayer(netMsg.conn, player);
			netMsg.conn.RemovePlayerController(msg.playerControllerId);
		}

		void OnServerAddPlayerInternal(NetworkConnection conn, short playerControllerId) {
			if (this.playerPrefab == null) {
				Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
				return;
			}
			PlayerController existing = conn.GetPlayerController(playerControllerId);
			if (existing != null && existing.gameObject != null) {
				Debug.LogError("There is already a player at that playerControllerId for this connections.");
				return;
			}
			// Instantiates at the prefab's own pose. UNet places the player at GetStartPosition()
			// when start positions exist, and it refuses a prefab without a NetworkIdentity, which
			// AddPlayerForConnection here adds instead.
			GameObject player = Object.Instantiate(this.playerPrefab);
			NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
		}

		// ---- virtual callbacks (UNet's defaults) ----

		public virtual void OnServerConnect(NetworkConnection conn) {
		}

		public virtual void OnServerDisconnect(NetworkConnection conn) {
			NetworkServer.DestroyPlayersForConnection(conn);
			if (conn.lastError != NetworkError.Ok) {
				Debug.LogError("ServerDisconnected due to error: " + conn.lastError);
			}
		}

		public virtual void OnServerReady(NetworkConnection conn) {
			NetworkServer.SetClientReady(conn);
		}

		public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader) {
			this.OnServerAddPlayerInternal(conn, playerControllerId);
		}

		public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) {
			this.OnServerAddPlayerInternal(conn, playerControllerId);
		}

		public virtual void OnServerRemovePlayer(NetworkConnection conn, PlayerController player) {
			if (player != null && player.gameObject != null) {
				NetworkServer.Destroy(player.gameObject);
			}
		}

		public virtual void OnServerError(NetworkConnection conn, int errorCode) {
		}

		public virtual void OnServerSceneChanged(string sceneName) {
		}

		public virtual void OnClientConnect(NetworkConnection conn) {
			if (!this.clientLoadedScene) {
				ClientScene.Ready(conn);
				if (this.autoCreatePlayer) {
					ClientScene.AddPlayer(0);
				}
			}
		}

		public virtual void OnClientDisconnect(NetworkConnection conn) {
			this.StopClient();
			if (conn.lastError != NetworkError.Ok) {
				Debug.LogError("ClientDisconnected due to error: " + conn.lastError);
			}
		}

		public virtual void OnClientError(NetworkConnection conn, int errorCode) {
		}

		public virtual void OnClientNotReady(NetworkConnection conn) {
		}

		public virtual void OnClientSceneChanged(NetworkConnection conn) {
			if (!conn.isReady) {
				ClientScene.Ready(conn);
			}
			if (!this.autoCreatePlayer) {
				return;
			}
			bool addPlayer = true;
			foreach (PlayerController player in ClientScene.localPlayers) {
				if (player.gameObject != null) {
					addPlayer = false;
					break;
				}
			}
			if (addPlayer) {
				ClientScene.AddPlayer(0);
			}
		}

		public virtual void OnStartHost() {
		}

		public virtual void OnStartServer() {
		}

		public virtual void OnStartClient(NetworkClient client) {
		}

		public virtual void OnStopServer() {
		}

		public virtual void OnStopClient() {
		}

		public virtual void OnStopHost() {
		}

		internal static void ResetStatics() {
			singleton = null;
			networkSceneName = "";
			s_LoadingScene = null;
			s_ClientReadyConnection = null;
		}
	}
}
