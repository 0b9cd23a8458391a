// Stand-in for UNet's NetworkClient: a client that reaches a server listening in this same process, or fails with a Timeout disconnect.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking {
	public class NetworkClient {
		static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
		static bool s_IsActive;

		readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
		NetworkConnection m_Connection;

		public static bool active { get { return s_IsActive; } }

		public NetworkConnection connection { get { return this.m_Connection; } }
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
			this.m_Connection = this.NewConnection();
			// serverIp is ignored in this stub: only the port and the in-process server's state
			// decide the outcome. UNet instead opens a transport connection to that address.
			if (NetworkServer.active && !NetworkServer.dontListen && NetworkServer.listenPort == serverPort) {
				NetworkServer.AcceptConnection(this.m_Connection, false);
			} else {
				this.m_Connection.lastError = NetworkError.Timeout;
				UNetRuntime.Enqueue(this.m_Connection, MsgType.Disconnect, new byte[0]);
			}
		}

		internal void ConnectLocal() {
			s_IsActive = true;
			this.m_Connection = this.NewConnection();
			NetworkServer.AcceptConnection(this.m_Connection, true);
		}

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler) {
			this.handlers[msgType] = handler;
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

		internal static void ResetStatics() {
			s_Clients.Clear();
			s_IsActive = false;
		}
	}
}
