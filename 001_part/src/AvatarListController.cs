/*
 * Builds a scrollable avatar picker from GameManagement's avatar list and keeps one item
 * highlighted. Awake caches the scroll content panel. Start rebuilds the items, selects the one
 * matching the stored avatar resource name (or else the first item) and scrolls it into view.
 * Tapped items call back into OnSelect, which moves the highlight and stores the choice in
 * GameManagement. AddAvatarListItem merges entries by resource name, so each name gets one item.
 */
using UnityEngine;
using UnityEngine.UI;


public class AvatarListController : MonoBehaviour {

    // Private
    RectTransform contentPanel;
    AvatarListItem currentAvatar;
    ScrollRect scrollRect;

    // Public
    public GameObject avatarListItemPrefab;

    void Awake () {
        // Expects a "Viewport" child with a "Content" child. The content panel is both the parent
        // of the items and the rect that SnapTo moves.
        contentPanel = transform.Find ("Viewport").Find ("Content").GetComponent <RectTransform> ();
        scrollRect = GetComponent <ScrollRect>();
    }

    void Start () {
        ClearAll ();
        foreach (AvatarInfo avatarInfo in GameManagement.GetInstance().avatarInfos) {
            // Entries without a resource name get no item, because the resource name is the key
            // for thumbnails, duplicate checks and selection.
            if (avatarInfo.avatarResourceName == null || avatarInfo.avatarResourceName == string.Empty) {
                continue;
            }
            AddAvatarListItem (avatarInfo.avatarResourceName, avatarInfo.avatarName);
        }
        bool foundCurrentAvatar = false;
        // Scans from the last child down and stops at the first match. Since AddAvatarListItem
        // merges duplicates, there is at most one match among its items.
        for (int i = contentPanel.transform.childCount -1 ; i >= 0 ; i--) {
            AvatarListItem avatarListItem = contentPanel.transform.GetChild (i).GetComponent <AvatarListItem>();
            if (avatarListItem.avatarResourceName == GameManagement.GetInstance().GetAvatarResourceName()) {
                avatarListItem.Select ();
                currentAvatar = avatarListItem;
                foundCurrentAvatar = true;
                break;
            }
        }
        // Fallback for when the stored avatar has no item. This needs at least one item, or
        // GetChild(0) throws.
        if (!foundCurrentAvatar) {
            AvatarListItem avatarListItem = contentPanel.transform.GetChild(0).GetComponent <AvatarListItem>();
            avatarListItem.Select ();
            currentAvatar = avatarListItem;
        }
        SnapTo(currentAvatar.GetComponent <RectTransform>());
    }

    static void DestroyChildren(Transform transform) {
        for (int i = transform.childCount - 1; i >= 0; i--) {
            Destroy (transform.GetChild(i).gameObject);
        }
        // Destroy only takes effect at the end of the frame. Detaching drops childCount to zero at
        // once, so later scans in Start and AddAvatarListItem do not find items that are about to
        // disappear.
        transform.DetachChildren ();
    }

    public void ClearAll() {
        DestroyChildren (contentPanel.transform);
    }

    void SnapTo (RectTransform target) {
        // Forces a layout pass first, so item positions are current before they are read.
        Canvas.ForceUpdateCanvases ();
        // Moves the content so the target lands where the content's origin was in scroll-rect
        // space, then shifts it right by one item width. For example, with the content at x 0 and
        // the target at x 300, the new anchored x is -300 plus the target's width.
        contentPanel.anchoredPosition =
            (Vector2)scrollRect.transform.InverseTransformPoint (contentPanel.position)
                - (Vector2)scrollRect.transform.InverseTransformPoint (target.position)
                + new Vector2 (target.rect.width, 0);
    }

    public void AddAvatarListItem (string avatarResourceName, string avatarName) {
        bool foundSame = false;
        for (int i = contentPanel.transform.childCount - 1; i >= 0; i--) {
            AvatarListItem otherAvatarListItem = contentPanel.transform.GetChild (i).GetComponent <AvatarListItem>();
            // A match re-initialises the existing item in place, which also clears its highlight
            // through Init.
            if (otherAvatarListItem.avatarResourceName.Equals (avatarResourceName)) {
                otherAvatarListItem.Init (this, avatarResourceName, avatarName);
                foundSame = true;
                break;
            }
        }
        if (!foundSame) {
            GameObject avatarListItem = Instantiate (avatarListItemPrefab);
            AvatarListItem avatarItem = avatarListItem.GetComponent <AvatarListItem>();
            avatarItem.Init (this, avatarResourceName, avatarName);
            // Passing false keeps the prefab's local layout values instead of preserving its world
            // position under the new parent.
            avatarListItem.transform.SetParent (contentPanel.transform, false);
            avatarListItem.transform.localScale = Vector3.one;
        }
    }
    

    public void OnSelect(AvatarListItem selectedListItem) {
        for (int i = contentPanel.transform.childCount -1 ; i >= 0 ; i--) {
            AvatarListItem avatarListItem = contentPanel.transform.GetChild (i).GetComponent <AvatarListItem>();
            // Compares by reference. Every other item is deselected, so only the tapped item stays
            // highlighted, and the choice is written straight to GameManagement.
            if (avatarListItem == selectedListItem) {
                avatarListItem.Select ();
                currentAvatar = avatarListItem;
                GameManagement.GetInstance().SetAvatar(currentAvatar.avatarResourceName);
            } else {
                avatarListItem.Deselect ();
            }
        }
    }

}
