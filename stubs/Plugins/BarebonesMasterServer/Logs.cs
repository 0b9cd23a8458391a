// Stand-in for Barebones' Logs: writes to the Unity log with a "[Msf]" prefix.
namespace Barebones.MasterServer {
	public static class Logs {
		public static void Error(object message) {
			UnityEngine.Debug.LogError("[Msf] " + message);
		}

		public static void Info(object message) {
			UnityEngine.Debug.Log("[Msf] " + message);
		}
	}
}
