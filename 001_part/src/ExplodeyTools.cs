using UnityEngine;

/// <summary>
/// Small shared helpers.
/// </summary>
public static class ExplodeyTools
{
	/// <summary>
	/// Depth-first search of parent's descendants for the first one named name; null if none.
	/// </summary>
	public static Transform FindTransform(Transform parent, string name) {
		for (int i = 0; i < parent.childCount; i++) {
			Transform child = parent.GetChild(i);
			if (child.name == name) {
				return child;
			}
			Transform found = FindTransform(child, name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}
}
