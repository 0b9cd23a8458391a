// Stand-in for Barebones' client socket to the master server: no transport; it is connected only when the host or a test calls Connect().
using System;

namespace Barebones.MasterServer {
	public class ClientSocket {
		event Action Connected;

		// Stand-in's own: true after Connect().
		public bool IsConnected { get; private set; }

		// Stand-in's own: marks the connection as made and calls the listeners.
		public void Connect() {
			if (this.IsConnected) {
				return;
			}
			this.IsConnected = true;
			Logs.Info("Connected to master server (stand-in)");
			if (this.Connected != null) {
				this.Connected();
			}
		}

		public void AddConnectionListener(Action callback, bool invokeIfConnected = true) {
			this.Connected += callback;
			if (this.IsConnected && invokeIfConnected) {
				callback();
			}
		}
	}
}
