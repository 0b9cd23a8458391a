// Stand-in for UNet's NetworkBehaviour: a MonoBehaviour whose network state reads the one-process host (a host is server and client at once).
using System;

namespace UnityEngine.Networking {
	[RequireComponent(typeof(NetworkIdentity))]
	public class NetworkBehaviour : MonoBehaviour {
		[NonSerialized] NetworkIdentity m_MyView;

		/// <summary>
		/// Both flags read process-wide state. UNet's NetworkBehaviour asks its NetworkIdentity
		/// instead, which turns true only once this object is spawned on that side.
		/// </summary>
		public bool isServer { get { return NetworkServer.active; } }
		public bool isClient { get { return NetworkClient.active; } }
		public bool isLocalPlayer { get { NetworkIdentity id = this.netIdentity; return id != null && id.isLocalPlayer; } }
		public bool hasAuthority { get { NetworkIdentity id = this.netIdentity; return id != null && id.hasAuthority; } }
		public bool localPlayerAuthority { get { NetworkIdentity id = this.netIdentity; return id != null && id.localPlayerAuthority; } }

		public NetworkIdentity netIdentity {
			get {
				if (this.m_MyView == null || !ReferenceEquals(this.m_MyView.gameObject, this.gameObject)) {
					this.m_MyView = this.GetComponent<NetworkIdentity>();
				}
				return this.m_MyView;
			}
		}

		public virtual bool OnSerialize(NetworkWriter writer, bool initialState) {
			return false;
		}

		public virtual void OnDeserialize(NetworkReader reader, bool initialState) {
		}

		public virtual void OnNetworkDestroy() {
		}

		public virtual void OnStartServer() {
		}

		public virtual void OnStartClient() {
		}

		public virtual void OnStartLocalPlayer() {
		}

		public virtual void OnStartAuthority() {
		}
	}
}
