// Stand-in for UNet's UnityEngine.Networking.NetworkSystem messages (the namespace is imported by the game).
namespace UnityEngine.Networking.NetworkSystem {
	public class StringMessage : MessageBase {
		public string value;

		public StringMessage() {
		}

		public StringMessage(string v) {
			this.value = v;
		}
	}

	public class IntegerMessage : MessageBase {
		public int value;

		public IntegerMessage() {
		}

		public IntegerMessage(int v) {
			this.value = v;
		}
	}

	public class EmptyMessage : MessageBase {
		public override void Deserialize(NetworkReader reader) {
		}

		public override void Serialize(NetworkWriter writer) {
		}
	}

	public class AddPlayerMessage : MessageBase {
		public short playerControllerId;
		public int msgSize;
		public byte[] msgData;
	}

	public class RemovePlayerMessage : MessageBase {
		public short playerControllerId;
	}
}
