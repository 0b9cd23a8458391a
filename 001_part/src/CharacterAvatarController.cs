/*
 * Drives one character portrait in the dialog UI by setting or mirroring the sprite on the
 * "Sprite" child and switching the Animator between its "Highlighted" and "Normal" states. Two
 * flags remember the last zoom request, so repeating the same request does not restart the
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages UI for character avatar
/// </summary>
public class CharacterAvatarController : MonoBehaviour {

    // Private
    Image image;
    Animator animator;
    bool zoomedIn;
    bool zoomedOut;

    void Awake () {
        animator = GetComponent <Animator>();
        image = transform.Find ("Sprite").GetComponent <Image>();
        // Both flags start false, so the first ZoomIn or ZoomOut always plays.
        zoomedIn = false;
        zoomedOut = false;
    }

    public void SetSprite(Sprite sprite) {
        image.sprite = sprite;
    }

    public void FlipX(bool flipX) {
        Vector3 scale = image.rectTransform.localScale;
        // Using the absolute value makes the result depend only on flipX, not on the current sign.
        // Repeated calls with true keep the image mirrored rather than toggling it.
        scale.x = Mathf.Abs (scale.x) * (flipX == false ? 1 : -1);
        image.rectTransform.localScale = scale;
    }

    public void ZoomIn() {
        if (zoomedIn) {
            return;
        }
        zoomedIn = true;
        zoomedOut = false;
        animator.Play ("Highlighted");
    }

    public void ZoomOut() {
        if (zoomedOut) {
            return;
        }
        zoomedIn = false;
        zoomedOut = true;
        animator.Play ("Normal");
    }
}
