using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Tests;

/// <summary>
/// Each test starts from an empty engine with its own save folder; BootGame builds the persistent
/// "Game Management" (with the dialog UI and a small catalogue) and "Multiplayer Management" as the
/// start does.
/// </summary>
public abstract class GameTest : IDisposable {
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "heli-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest() {
		EngineHost.Reset();
		EngineHost.platform = RuntimePlatform.WindowsPlayer;
		EngineHost.commandLineArgs = new string[0];
		EngineHost.persistentDataPath = this.dataPath;
	}

	protected static GameManagement BootGame(bool forPublicDistribution = true) {
		BootScenes.forPublicDistribution = forPublicDistribution;
		GameManagement gameManagement = BootScenes.BuildGameManagement();
		GameObject multiplayer = BootScenes.Make("Multiplayer Management", null, false);
		multiplayer.AddComponent<MultiplayerManagement>();
		multiplayer.SetActive(true);
		return gameManagement;
	}

	protected static bool Logged(string text) {
		return EngineHost.logs.Any(line => line.Contains(text));
	}

	public void Dispose() {
		EngineHost.Reset();
		if (Directory.Exists(this.dataPath)) {
			Directory.Delete(this.dataPath, true);
		}
	}
}
