// Stand-in for Barebones' Msf entry point: Args read the real command line (EngineHost.commandLineArgs); Connection is a plain stand-in socket.
namespace Barebones.MasterServer {
	public static class Msf {
		public static MsfArgs Args { get; private set; }
		public static ClientSocket Connection { get; private set; }

		static Msf() {
			Args = new MsfArgs();
			Connection = new ClientSocket();
			UnityEngine.EngineHost.ResetHooks += () => Connection = new ClientSocket();
		}
	}
}
