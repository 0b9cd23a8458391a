// Stand-in for UNet's NetworkIdentity: holds the net id, authority and local-player flags of one networked object in the one-process host.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking {
	public sealed class NetworkIdentity : MonoBehaviour {
		public bool serverOnly;
		public bool localPlayerAuthority;

		[NonSerialized] internal NetworkInstanceId m_NetId;
		[NonSerialized] internal bool m_IsLocalPlayer;
		[NonSerialized] internal bool m_HasAuthority;

		public NetworkInstanceId netId { get { return this.m_NetId; } }
		public bool isLocalPlayer { get { return this.m_IsLocalPlayer && this.isSpawned; } }
		public bool hasAuthority { get { return this.m_HasAuthority && this.isSpawned; } }

		internal bool isSpawned {
			get {
				NetworkIdentity found;
				return !this.m_NetId.IsEmpty() && NetworkServer.objects.TryGetValue(this.m_NetId, out found) && ReferenceEquals(found, this);
			}
		}

		internal void ClearRuntimeState() {
			this.m_NetId = new NetworkInstanceId(0);
			this.m_IsLocalPlayer = false;
			this.m_HasAuthority = false;
		}

		internal NetworkBehaviour[] Behaviours() {
			return this.GetComponents<NetworkBehaviour>();
		}

		// Calls one NetworkBehaviour callback on each behaviour; an exception is logged, as UNet does, and the rest still run.
		internal void ForEachBehaviour(string what, Action<NetworkBehaviour> call) {
			foreach (NetworkBehaviour behaviour in this.Behaviours()) {
				try {
					call(behaviour);
				} catch (Exception e) {
					Debug.LogError("Exception in " + what + ":" + e.Message + " " + e.StackTrace);
				}
			}
		}
	}
}
