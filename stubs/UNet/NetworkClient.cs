// Stand-in for UNet's NetworkClient: a client that reaches a server listening in this same process, or fails with a Timeout disconnect.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking {
	public class NetworkClient {
		static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
		static bool s_IsActive;

		readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
		NetworkConnection m_Connection;
		string m_ServerIp = "";
		int m_ServerPort;
		internal bool isLocalClient;

		public static List<NetworkClient> allClients { get { return s_Clients; } }
		public static bool active { get { return s_IsActive; } }

		public NetworkConnection connection { get { return this.m_Connection; } }
		public string serverIp { get { return this.m_ServerIp; } }
		public int serverPort { get { return this.m_ServerPort; } }
		public bool isConnected { get { return this.m_Connection != null && this.m_Connection.connected; } }

		public NetworkClient() {
			s_Clients.Add(this);
		}

		NetworkConnection NewConnection() {
			NetworkConnection conn = new NetworkConnection();
			conn.handlers = this.handlers;
			return conn;
		}

		// Reaches the in-process server when it listens on this port; otherwise the client gets a
		// Disconnect (lastError Timeout) on the next frame.
		public void Connect(string serverIp, int serverPort) {
			s_IsActive = true;
			this.m_ServerIp = serverIp;
			this.m_ServerPort = serverPort;
			this.m_Connection = this.NewConnection();
			this.m_Connection.address = serverIp;
			if (NetworkServer.active && !NetworkServer.dontListen && NetworkServer.listenPort == serverPort) {
				NetworkServer.AcceptConnection(this.m_Connection, false);
			} else {
				this.m_Connection.lastError = NetworkError.Timeout;
				UNetRuntime.Enqueue(this.m_Connection, MsgType.Disconnect, new byte[0], 0);
			}
		}

		internal void ConnectLocal() {
			s_IsActive = true;
			this.isLocalClient = true;
			this.m_ServerIp = "localServer";
			this.m_Connection = this.NewConnection();
			this.m_Connection.address = "localServer";
			NetworkServer.AcceptConnection(this.m_Connection, true);
		}

		public bool Send(short msgType, MessageBase msg) {
			if (this.m_Connection == null) {
				Debug.LogError("NetworkClient Send with no connection");
				return false;
			}
			return this.m_Connection.Send(msgType, msg);
		}

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler) {
			this.handlers[msgType] = handler;
		}

		public void UnregisterHandler(short msgType) {
			this.handlers.Remove(msgType);
		}

		public void Disconnect() {
			if (this.m_Connection != null) {
				this.m_Connection.Disconnect();
			}
		}

		public void Shutdown() {
			if (this.m_Connection != null) {
				if (this.m_Connection.connected) {
					this.m_Connection.Disconnect();
				}
				this.m_Connection.handlers = null;
				ClientScene.ClearReadyConnection(this.m_Connection);
			}
			this.handlers.Clear();
			s_Clients.Remove(this);
			if (s_Clients.Count == 0) {
				s_IsActive = false;
			}
		}

		public static void ShutdownAll() {
			foreach (NetworkClient client in s_Clients.ToArray()) {
				client.Shutdown();
			}
			s_IsActive = false;
		}

		internal static void ResetStatics() {
			s_Clients.Clear();
			s_IsActive = false;
		}
	}
}
