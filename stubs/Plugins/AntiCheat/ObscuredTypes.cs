// Stand-in for Anti-Cheat Toolkit's ObscuredTypes: nothing is used from it; one internal placeholder type makes the namespace exist so the game's `using` compiles.
namespace CodeStage.AntiCheat.ObscuredTypes {
	internal static class NamespacePlaceholder {
	}
}
