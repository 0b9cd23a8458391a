// Stand-in for UNet's ClientScene: readiness and AddPlayer requests of the in-process client.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking {
	public class ClientScene {
		static NetworkConnection s_ReadyConnection;
		static readonly List<PlayerController> s_NoPlayers = new List<PlayerController>();

		public static List<PlayerController> localPlayers { get { return s_ReadyConnection != null ? s_ReadyConnection.playerControllers : s_NoPlayers; } }

		public static bool Ready(NetworkConnection conn) {
			if (conn == null) {
				Debug.LogError("Ready() called with invalid connection object: conn=null");
				return false;
			}
			// This stub checks readiness on the connection, while UNet keeps one static ready
			// flag, so a second connection can become ready here.
			if (conn.isReady) {
				Debug.LogError("A connection has already been set as ready. There can only be one.");
				return false;
			}
			s_ReadyConnection = conn;
			conn.isReady = true;
			// This stub sends a null message, where UNet sends a ReadyMessage.
			conn.Send(MsgType.Ready, null);
			return true;
		}

		public static bool AddPlayer(short playerControllerId) {
			return AddPlayer(null, playerControllerId, null);
		}

		// Sends the AddPlayer request; the server's handler gets the extra message as a NetworkReader over its bytes.
		public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage) {
			if (playerControllerId < 0) {
				Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is negative");
				return false;
			}
			if (readyConn != null) {
				s_ReadyConnection = readyConn;
				readyConn.isReady = true;
			}
			if (s_ReadyConnection == null) {
				Debug.LogError("Must call AddPlayer() with a connection the first time to become ready.");
				return false;
			}
			PlayerController existing = s_ReadyConnection.GetPlayerController(playerControllerId);
			if (existing != null && existing.gameObject != null) {
				Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " already in use.");
				return false;
			}
			AddPlayerMessage msg = new AddPlayerMessage();
			msg.playerControllerId = playerControllerId;
			if (extraMessage != null) {
				NetworkWriter writer = new NetworkWriter();
				extraMessage.Serialize(writer);
				msg.msgData = writer.ToArray();
				msg.msgSize = msg.msgData.Length;
			}
			return s_ReadyConnection.Send(MsgType.AddPlayer, msg);
		}

		public static NetworkClient ConnectLocalServer() {
			NetworkClient client = new NetworkClient();
			client.ConnectLocal();
			return client;
		}

		internal static void ClearReadyConnection(NetworkConnection conn) {
			if (ReferenceEquals(s_ReadyConnection, conn)) {
				s_ReadyConnection = null;
			}
		}

		internal static void ResetStatics() {
			s_ReadyConnection = null;
		}
	}
}
