using UnityEngine;

/// <summary>
/// Icon lookups for the loadout slots: the icon of the weapon with that id, or null when there is
/// none (e.g. the -1 of an empty slot).
/// </summary>
public class LoadOutController : MonoBehaviour
{
	public static Sprite GetBlasterIcon(int id) {
		return IconOf(GameManagement.GetInstance().GetBlasterInfo(id));
	}

	public static Sprite GetRocketIcon(int id) {
		return IconOf(GameManagement.GetInstance().GetRocketInfo(id));
	}

	public static Sprite GetBombIcon(int id) {
		return IconOf(GameManagement.GetInstance().GetBombInfo(id));
	}

	static Sprite IconOf(Info info) {
		if (info == null) {
			return null;
		}
		return info.icon;
	}
}
