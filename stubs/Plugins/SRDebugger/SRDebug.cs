// Stand-in for SRDebugger's SRDebug: Init records that it ran; there is no debug panel.
using UnityEngine;

public static class SRDebug {
	// Stand-in's own: true after Init().
	public static bool IsInitialized { get; private set; }

	static SRDebug() {
		EngineHost.ResetHooks += () => IsInitialized = false;
	}

	public static void Init() {
		IsInitialized = true;
		Debug.Log("[SRDebugger] initialised");
	}
}
