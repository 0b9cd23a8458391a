/*
 * Holds the references the full-style dialog view needs: three avatars, left, right and center
 * name boxes, the typed text, the tinted background and the next-line marker.
 */
using UnityEngine;
using UnityEngine.UI;

public class FullDialog : MonoBehaviour
{
	public CharacterAvatarController leftAvatar;

	public Image leftNameBox;
	public Text leftNameText;
	public CharacterAvatarController rightAvatar;
	public CharacterAvatarController right2Avatar;
	public Image rightNameBox;
	public Text rightNameText;
	public Image centerNameBox;
	public Text centerNameText;

	public TextTyper dialogText;
	public Image background;
	public Color defaultBackgroundColor;
	public GUIImageFlasher nextImage;
}
