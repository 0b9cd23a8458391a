using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Post-mission panel for a newly unlocked blaster, rocket or bomb, shown with its icon.
/// </summary>
public class PostMissionSymbolUnlock : MonoBehaviour {
	public Text title;
	public Text subtitle;
	public Image image;
}
