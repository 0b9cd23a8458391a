using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades the alpha of the Image or SpriteRenderer on this object toward a target opacity, at
/// fadeSpeed alpha units per second. The colour itself is left as it is.
/// </summary>
public class SpriteFader : MonoBehaviour
{
	public float fadeSpeed = 2f;

	private Image image;
	private SpriteRenderer spriteRenderer;
	private float targetOpacity;

	void Awake() {
		this.image = GetComponent<Image>();
		this.spriteRenderer = GetComponent<SpriteRenderer>();
		// Starts at the current alpha, so nothing moves until ChangeToOpacity is called.
		this.targetOpacity = this.GetColor().a;
	}

	public void ChangeToOpacity(float opacity) {
		this.targetOpacity = opacity;
	}

	void Update() {
		Color color = this.GetColor();
		if (color.a == this.targetOpacity) {
			return;
		}
		color.a = Mathf.MoveTowards(color.a, this.targetOpacity, this.fadeSpeed * Time.deltaTime);
		this.SetColor(color);
	}

	Color GetColor() {
		if (this.image != null) {
			return this.image.color;
		}
		return this.spriteRenderer.color;
	}

	void SetColor(Color color) {
		if (this.image != null) {
			this.image.color = color;
		} else {
			this.spriteRenderer.color = color;
		}
	}
}
