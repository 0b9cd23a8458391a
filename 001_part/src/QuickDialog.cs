using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Quick dialog.
/// A single component that contains the information
/// used to display a single line of dialog
/// on our character bit with next button
/// can be used for cutscene or mid level dialog.
/// </summary>
public class QuickDialog : MonoBehaviour {
	public CharacterAvatarController avatar;

	public Text nameText;
	public Text dialogText;
	public TextTyper dialogTextTyper;
	/// <summary>
	/// The image flasher marks when the next button is available.
	/// </summary>
	public GUIImageFlasher nextImage; // I figure the image that displays when we actually have the next button available
	public Color defaultDialogBackgroundColor;
	public Image dialogBackground;
}
