// Stand-in for UNet's attributes: markers only ([Command] methods run as plain methods, [ClientRpc] ones only where a client is active; SyncVar hooks are polled by UNetRuntime).
using System;

namespace UnityEngine.Networking {
	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute {
		public string hook;
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ClientRpcAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ServerAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ClientAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class NetworkSettingsAttribute : Attribute {
		public int channel = 0;
	}
}
