// Stand-in for UNet's UnityEngine.Networking.NetworkSystem messages (the namespace is imported by the game).
namespace UnityEngine.Networking.NetworkSystem {
	public class AddPlayerMessage : MessageBase {
		public short playerControllerId;
		public int msgSize;
		public byte[] msgData;
	}

	public class RemovePlayerMessage : MessageBase {
		public short playerControllerId;
	}
}
