using UnityEngine;
using UnityEngine.UI;
using UI.ThreeDimensional;

/// <summary>
/// Post-mission panel for a newly unlocked ship; the modal fills the texts and the 3D preview.
/// </summary>
public class PostMissionShipUnlock : MonoBehaviour {
	public Text title;
	public Text subtitle;
	public UIObject3D uiObject3D;
}
