// Stand-in for UNet's NetworkServer: the one-process server (active flag, connections, spawned objects, message handlers); spawning runs the UNet callbacks.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking {
	public sealed class NetworkServer {
		static bool s_Active;
		static bool s_LocalClientActive;
		static bool s_DontListen;
		static int s_ListenPort;
		static int s_NextConnectionId = 1;
		static uint s_NextNetId = 1;
		static NetworkConnection s_LocalConnection;
		static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
		static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
		internal static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();

		public static bool active { get { return s_Active; } }
		public static bool dontListen { get { return s_DontListen; } set { s_DontListen = value; } }
		public static int listenPort { get { return s_ListenPort; } }
		public static List<NetworkConnection> connections { get { return s_Connections; } }
		public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get { return s_Objects; } }

		public static bool Listen(int serverPort) {
			return Listen("", serverPort);
		}

		public static bool Listen(string ipAddress, int serverPort) {
			if (s_Active && !s_DontListen && s_ListenPort == serverPort) {
				return true;
			}
			if (!s_DontListen) {
				s_ListenPort = serverPort;
			}
			// Always succeeds and binds no transport host, so listenPort is only recorded. UNet
			// opens a socket on the port unless dontListen is set, and its Listen can return
			// false.
			s_Active = true;
			UNetRuntime.KeepClientRpcsToClients();
			return true;
		}

		public static void Shutdown() {
			DisconnectAll();
			s_Active = false;
			s_LocalClientActive = false;
			s_LocalConnection = null;
			s_DontListen = false;
			s_ListenPort = 0;
			s_Objects.Clear();
			handlers.Clear();
		}

		public static void DisconnectAll() {
			foreach (NetworkConnection conn in s_Connections.ToArray()) {
				conn.Disconnect();
			}
		}

		public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) {
			handlers[msgType] = handler;
		}

		// A client reaching this server: makes the server-side end of the link and queues Connect to both ends.
		internal static NetworkConnection AcceptConnection(NetworkConnection clientConn, bool isLocal) {
			NetworkConnection serverConn = new NetworkConnection();
			serverConn.connectionId = isLocal ? 0 : s_NextConnectionId++;
			serverConn.hostId = isLocal ? -1 : 0;
			serverConn.handlers = handlers;
			serverConn.connected = true;
			serverConn.isLocal = isLocal;
			serverConn.isServerSide = true;
			serverConn.peer = clientConn;
			clientConn.peer = serverConn;
			clientConn.connected = true;
			clientConn.isLocal = isLocal;
			clientConn.connectionId = serverConn.connectionId;
			if (isLocal) {
				s_LocalConnection = serverConn;
				s_LocalClientActive = true;
				s_Connections.Insert(0, serverConn);
			} else {
				s_Connections.Add(serverConn);
			}
			UNetRuntime.Enqueue(serverConn, MsgType.Connect, new byte[0]);
			UNetRuntime.Enqueue(clientConn, MsgType.Connect, new byte[0]);
			return serverConn;
		}

		internal static void RemoveConnection(NetworkConnection serverConn) {
			s_Connections.Remove(serverConn);
			if (ReferenceEquals(serverConn, s_LocalConnection)) {
				s_LocalConnection = null;
				s_LocalClientActive = false;
			}
		}

		public static void Spawn(GameObject obj) {
			if (!s_Active) {
				Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
				return;
			}
			if (obj == null) {
				Debug.LogError("SpawnObject: object is null");
				return;
			}
			NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
			if (identity == null) {
				// UNet logs an error and returns when the object has no NetworkIdentity. This stub
				// adds one, here and in AddPlayerForConnection.
				identity = obj.AddComponent<NetworkIdentity>();
			}
			if (identity.isSpawned) {
				return;
			}
			identity.ClearRuntimeState();
			SpawnIdentity(identity);
		}

		// Assigns a net id, gives the server authority unless the object is player-owned, then runs
		// OnStartServer and, for a host, OnStartClient and OnStartAuthority.
		internal static void SpawnIdentity(NetworkIdentity identity) {
			// Spawning here only runs local callbacks. UNet also sends spawn messages to each
			// observing ready client, and its Destroy likewise tells clients to remove the object.
			identity.m_NetId = new NetworkInstanceId(s_NextNetId++);
			s_Objects[identity.m_NetId] = identity;
			if (!identity.localPlayerAuthority) {
				identity.m_HasAuthority = true;
			}
			identity.ForEachBehaviour("OnStartServer", b => b.OnStartServer());
			if (NetworkClient.active && s_LocalClientActive) {
				identity.ForEachBehaviour("OnStartClient", b => b.OnStartClient());
			}
			if (identity.m_HasAuthority) {
				identity.ForEachBehaviour("OnStartAuthority", b => b.OnStartAuthority());
			}
			if (identity.m_IsLocalPlayer) {
				identity.ForEachBehaviour("OnStartLocalPlayer", b => b.OnStartLocalPlayer());
			}
		}

		public static void Destroy(GameObject obj) {
			if (obj == null) {
				Debug.Log("NetworkServer DestroyObject is null");
				return;
			}
			NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
			if (identity != null) {
				s_Objects.Remove(identity.m_NetId);
				identity.ForEachBehaviour("OnNetworkDestroy", b => b.OnNetworkDestroy());
			} else {
				foreach (NetworkBehaviour behaviour in obj.GetComponents<NetworkBehaviour>()) {
					behaviour.OnNetworkDestroy();
				}
			}
			Object.Destroy(obj);
		}

		// Spawns every NetworkIdentity object of the loaded scenes that is not spawned yet (objects with a
		// NetworkBehaviour but no NetworkIdentity get one).
		public static bool SpawnObjects() {
			if (!s_Active) {
				return true;
			}
			foreach (GameObject go in UNetRuntime.SceneNetworkObjects()) {
				NetworkIdentity identity = go.GetComponent<NetworkIdentity>();
				if (identity == null) {
					// UNet spawns only scene objects that already carry a NetworkIdentity with a
					// scene id.
					identity = go.AddComponent<NetworkIdentity>();
				}
				if (identity.serverOnly && !s_Active) {
					continue;
				}
				if (!identity.isSpawned) {
					identity.ClearRuntimeState();
					if (!go.activeSelf) {
						go.SetActive(true);
					}
					SpawnIdentity(identity);
				}
			}
			return true;
		}

		public static void SetClientReady(NetworkConnection conn) {
			// Only sets the flag. UNet also spawns the objects this connection observes on that
			// client.
			conn.isReady = true;
		}

		public static void SetClientNotReady(NetworkConnection conn) {
			if (conn.isReady) {
				conn.isReady = false;
				if (conn.peer != null) {
					conn.peer.isReady = false;
				}
				if (conn.connected) {
					conn.Send(MsgType.NotReady, null);
				}
			}
		}

		public static void SetAllClientsNotReady() {
			foreach (NetworkConnection conn in s_Connections.ToArray()) {
				SetClientNotReady(conn);
			}
		}

		public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId) {
			if (conn == null || player == null) {
				Debug.LogError("AddPlayer: connection or player is null");
				return false;
			}
			NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
			if (identity == null) {
				identity = player.AddComponent<NetworkIdentity>();
			}
			PlayerController old = conn.GetPlayerController(playerControllerId);
			if (old != null && old.gameObject != null) {
				Debug.LogError("AddPlayer: player object already exists for playerControllerId of " + playerControllerId);
				return false;
			}
			if (old != null && old.unetView != null && !ReferenceEquals(old.unetView, identity)) {
				old.unetView.m_IsLocalPlayer = false;
			}
			conn.isReady = true;
			bool isLocal = conn.isLocal;
			bool wasSpawned = identity.isSpawned;
			bool hadAuthority = identity.m_HasAuthority;
			identity.m_IsLocalPlayer = isLocal;
			identity.m_HasAuthority = isLocal || !identity.localPlayerAuthority;
			PlayerController controller = new PlayerController(player, playerControllerId);
			conn.SetPlayerController(controller);
			if (conn.peer != null) {
				conn.peer.SetPlayerController(controller);
			}
			if (!wasSpawned) {
				SpawnIdentity(identity);
			} else {
				if (identity.m_HasAuthority && !hadAuthority) {
					identity.ForEachBehaviour("OnStartAuthority", b => b.OnStartAuthority());
				}
				if (isLocal) {
					identity.ForEachBehaviour("OnStartLocalPlayer", b => b.OnStartLocalPlayer());
				}
			}
			return true;
		}

		public static void DestroyPlayersForConnection(NetworkConnection conn) {
			foreach (PlayerController player in conn.playerControllers.ToArray()) {
				if (player.gameObject != null) {
					Destroy(player.gameObject);
				}
			}
			conn.playerControllers.Clear();
		}

		internal static void ResetStatics() {
			s_Active = false;
			s_LocalClientActive = false;
			s_DontListen = false;
			s_ListenPort = 0;
			s_NextConnectionId = 1;
			s_NextNetId = 1;
			s_LocalConnection = null;
			s_Connections.Clear();
			s_Objects.Clear();
			handlers.Clear();
		}
	}
}
