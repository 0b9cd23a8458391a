// Stand-in for UNet's NetworkDiscovery: LAN broadcast inside this process; running servers announce broadcastData every broadcastInterval ms to running clients on the same port.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking {
	public struct NetworkBroadcastResult {
		public string serverAddress;
		public byte[] broadcastData;
	}

	public class NetworkDiscovery : MonoBehaviour {
		const int kMaxBroadcastMsgSize = 1024;
		static readonly List<NetworkDiscovery> s_Running = new List<NetworkDiscovery>();

		public int broadcastPort = 47777;
		public int broadcastKey = 2222;
		public int broadcastVersion = 1;
		public int broadcastSubVersion = 1;
		public int broadcastInterval = 1000;
		public bool useNetworkManager = false;
		public string broadcastData = "HELLO";

		[NonSerialized] int m_HostId = -1;
		[NonSerialized] bool m_Running;
		[NonSerialized] bool m_IsServer;
		[NonSerialized] bool m_IsClient;
		[NonSerialized] string m_MsgOut;
		[NonSerialized] float m_LastSent = float.NegativeInfinity;
		[NonSerialized] Dictionary<string, NetworkBroadcastResult> m_BroadcastsReceived;
		static int s_NextHostId;

		public bool running { get { return this.m_Running; } set { this.m_Running = value; } }
		public bool isServer { get { return this.m_IsServer; } set { this.m_IsServer = value; } }
		public bool isClient { get { return this.m_IsClient; } set { this.m_IsClient = value; } }
		public Dictionary<string, NetworkBroadcastResult> broadcastsReceived { get { return this.m_BroadcastsReceived; } }

		// Fixes the data that StartAsServer will announce (changing broadcastData later needs StopBroadcast, Initialize, StartAsServer).
		public bool Initialize() {
			if (this.broadcastData.Length >= kMaxBroadcastMsgSize) {
				Debug.LogError("NetworkDiscovery Initialize - data too large. max is " + kMaxBroadcastMsgSize);
				return false;
			}
			if (this.useNetworkManager && NetworkManager.singleton != null) {
				this.broadcastData = "NetworkManager:" + NetworkManager.singleton.networkAddress + ":" + NetworkManager.singleton.networkPort;
			}
			this.m_MsgOut = this.broadcastData;
			this.m_BroadcastsReceived = new Dictionary<string, NetworkBroadcastResult>();
			return true;
		}

		public bool StartAsServer() {
			if (this.m_HostId != -1 || this.m_Running) {
				Debug.LogWarning("NetworkDiscovery StartAsServer already started");
				return false;
			}
			if (this.m_MsgOut == null) {
				Debug.LogError("NetworkDiscovery StartAsServer, NetworkDiscovery is not initialized");
				return false;
			}
			this.m_HostId = ++s_NextHostId;
			this.m_Running = true;
			this.m_IsServer = true;
			this.m_LastSent = float.NegativeInfinity;
			s_Running.Add(this);
			return true;
		}

		public bool StartAsClient() {
			if (this.m_HostId != -1 || this.m_Running) {
				Debug.LogWarning("NetworkDiscovery StartAsClient already started");
				return false;
			}
			if (this.m_BroadcastsReceived == null) {
				Debug.LogError("NetworkDiscovery StartAsClient, NetworkDiscovery is not initialized");
				return false;
			}
			this.m_HostId = ++s_NextHostId;
			this.m_Running = true;
			this.m_IsClient = true;
			s_Running.Add(this);
			return true;
		}

		public void StopBroadcast() {
			if (this.m_HostId == -1) {
				Debug.LogError("NetworkDiscovery StopBroadcast not initialized");
				return;
			}
			if (!this.m_Running) {
				Debug.LogWarning("NetworkDiscovery StopBroadcast not started");
				return;
			}
			s_Running.Remove(this);
			this.m_HostId = -1;
			this.m_Running = false;
			this.m_IsServer = false;
			this.m_IsClient = false;
			this.m_MsgOut = null;
			this.m_BroadcastsReceived = null;
		}

		public virtual void OnReceivedBroadcast(string fromAddress, string data) {
		}

		// Each frame: every running server whose interval has passed announces itself to every running client on its port and key.
		internal static void PollAll() {
			s_Running.RemoveAll(d => d == null || !d.m_Running);
			if (s_Running.Count == 0) {
				return;
			}
			float now = Time.unscaledTime;
			foreach (NetworkDiscovery server in s_Running.ToArray()) {
				if (!server.m_IsServer || !server.m_Running || now - server.m_LastSent < server.broadcastInterval / 1000f) {
					continue;
				}
				server.m_LastSent = now;
				foreach (NetworkDiscovery client in s_Running.ToArray()) {
					if (!client.m_IsClient || !client.m_Running || client == null) {
						continue;
					}
					if (client.broadcastPort != server.broadcastPort || client.broadcastKey != server.broadcastKey || client.broadcastVersion != server.broadcastVersion || client.broadcastSubVersion != server.broadcastSubVersion) {
						continue;
					}
					// Every broadcast comes from this one fixed address, whereas UNet reports each
					// sender's own address. Because broadcastsReceived is keyed by address,
					// servers in this process overwrite one another's entry, and the last server
					// to announce in a frame wins.
					string fromAddress = "127.0.0.1";
					NetworkBroadcastResult result = new NetworkBroadcastResult();
					result.serverAddress = fromAddress;
					result.broadcastData = Encoding.Unicode.GetBytes(server.m_MsgOut);
					client.m_BroadcastsReceived[fromAddress] = result;
					try {
						client.OnReceivedBroadcast(fromAddress, server.m_MsgOut);
					} catch (Exception e) {
						Debug.LogError("Exception in OnReceivedBroadcast: " + e);
					}
				}
			}
		}

		internal static void ResetStatics() {
			s_Running.Clear();
		}
	}
}
