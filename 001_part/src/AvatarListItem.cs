/*
 * Represents one avatar in the picker. Init loads its thumbnail from the "Avatar Thumbnails/"
 * resources folder and links it to its controller, taps are forwarded to that controller, and
 * Select and Deselect toggle the highlight object.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarListItem : MonoBehaviour {

    // Private
    AvatarListController avatarListController;

    // Public
    public Image avatarImageUI;
    public GameObject selectionUI;

    [HideInInspector]
    public string avatarResourceName;

    public void Init(AvatarListController avatarListController, string avatarResourceName, string avatarName) {
        // If no sprite of that name exists, the cast yields null and the Image falls back to its
        // own sprite.
        Sprite avatarSprite = Resources.Load("Avatar Thumbnails/" + avatarResourceName, typeof(Sprite)) as Sprite;
        avatarImageUI.overrideSprite = avatarSprite;
        this.avatarResourceName = avatarResourceName;
        this.avatarListController = avatarListController;
        // Every item starts unhighlighted; the controller decides which one to Select afterwards.
        Deselect ();
    }

    public void OnTapped() {
        avatarListController.OnSelect(this);
    }

    public void Select() {
        selectionUI.SetActive(true);
    }

    public void Deselect() {
        selectionUI.SetActive(false);
    }
}
