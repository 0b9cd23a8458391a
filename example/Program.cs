using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: it does the engine's part and no more. It registers the boot scenes, whose objects
/// are built in code as the scene files hold them, loads "Game Pre Entry" and runs frames.
/// "--server" starts it as the Linux dedicated-server player; the rest of the arguments are the
/// master server's (-msfLoadScene, -msfMachineIp, -msfAssignedPort).
/// </summary>
public static class Program {
	public static void Main(string[] args) {
		if (args.Length > 0 && args[0] == "--server") {
			EngineHost.platform = RuntimePlatform.LinuxPlayer;
			EngineHost.commandLineArgs = args.Skip(1).ToArray();
		}
		BootScenes.Register(true);
		SceneManager.LoadScene("Game Pre Entry");
		EngineHost.RunFor(1f);
		if (EngineHost.platform == RuntimePlatform.LinuxPlayer) {
			// The master server's side of the connection is not rebuilt; connecting lets the
			// pre-entry scene choose and start its level.
			Barebones.MasterServer.Msf.Connection.Connect();
		}
		EngineHost.RunFor(4f);
		Console.WriteLine("Active scene: " + SceneManager.GetActiveScene().name);
	}
}
