// Stand-in for UNet's NetworkConnection, PlayerController, NetworkMessage, MsgType and NetworkInstanceId: in-process connection pairs whose messages really serialize and arrive on the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking {
	public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

	public enum NetworkError {
		Ok = 0,
		Timeout = 6
	}

	public class MsgType {
		public const short Connect = 32;
		public const short Disconnect = 33;
		public const short Error = 34;
		public const short Ready = 35;
		public const short NotReady = 36;
		public const short AddPlayer = 37;
		public const short RemovePlayer = 38;
		public const short Highest = 47;
	}

	public struct NetworkInstanceId {
		readonly uint value;

		public NetworkInstanceId(uint value) {
			this.value = value;
		}

		public bool IsEmpty() {
			return this.value == 0;
		}

		public override bool Equals(object obj) {
			return obj is NetworkInstanceId && ((NetworkInstanceId)obj).value == this.value;
		}

		public override int GetHashCode() {
			return (int)this.value;
		}

		public override string ToString() {
			return this.value.ToString();
		}
	}

	public class NetworkMessage {
		public NetworkConnection conn;
		public NetworkReader reader;

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new() {
			TMsg msg = new TMsg();
			msg.Deserialize(this.reader);
			return msg;
		}
	}

	public class PlayerController {
		public short playerControllerId = -1;
		public NetworkIdentity unetView;
		public GameObject gameObject;

		public PlayerController(GameObject go, short playerControllerId) {
			this.gameObject = go;
			this.unetView = go != null ? go.GetComponent<NetworkIdentity>() : null;
			this.playerControllerId = playerControllerId;
		}

		public bool IsValid { get { return this.playerControllerId != -1; } }

		public override string ToString() {
			return "ID=" + this.playerControllerId + " NetworkIdentity NetID=" + (this.unetView != null ? this.unetView.netId.ToString() : "null") + " Player=" + (this.gameObject != null ? this.gameObject.name : "null");
		}
	}

	// One end of an in-process link: a server-side connection's peer is the client's connection and vice versa.
	public class NetworkConnection {
		public int hostId = -1;
		public int connectionId = -1;
		public bool isReady;
		public NetworkError lastError = NetworkError.Ok;
		internal NetworkConnection peer;
		internal Dictionary<short, NetworkMessageDelegate> handlers;
		internal bool connected;
		internal bool isLocal;
		internal bool isServerSide;
		readonly List<PlayerController> players = new List<PlayerController>();

		public List<PlayerController> playerControllers { get { return this.players; } }

		public virtual bool Send(short msgType, MessageBase msg) {
			return this.SendByChannel(msgType, msg, 0);
		}

		public virtual bool SendByChannel(short msgType, MessageBase msg, int channelId) {
			if (!this.connected || this.peer == null) {
				Debug.LogError("Send: connection " + this.connectionId + " is not connected");
				return false;
			}
			NetworkWriter writer = new NetworkWriter();
			if (msg != null) {
				msg.Serialize(writer);
			}
			// channelId is ignored here. UNet checks it against the connection's configured
			// channels and sends through that channel's buffer.
			UNetRuntime.Enqueue(this.peer, msgType, writer.ToArray());
			return true;
		}

		public void Disconnect() {
			UNetRuntime.Disconnect(this);
		}

		internal PlayerController GetPlayerController(short playerControllerId) {
			foreach (PlayerController player in this.players) {
				if (player.IsValid && player.playerControllerId == playerControllerId) {
					return player;
				}
			}
			return null;
		}

		internal void SetPlayerController(PlayerController player) {
			// Controllers are replaced by id and appended, so list order follows insertion. UNet
			// stores each controller at the index equal to its playerControllerId and fills gaps
			// with invalid controllers. Its RemovePlayerController leaves an invalid controller in
			// the slot rather than removing it.
			this.players.RemoveAll(p => p.playerControllerId == player.playerControllerId);
			this.players.Add(player);
		}

		internal void RemovePlayerController(short playerControllerId) {
			this.players.RemoveAll(p => p.playerControllerId == playerControllerId);
		}

		public override string ToString() {
			return "hostId: " + this.hostId + " connectionId: " + this.connectionId + " isReady: " + this.isReady;
		}
	}
}
