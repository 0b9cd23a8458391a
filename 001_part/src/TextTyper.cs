using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Types a line out into the Text on the same object, TypeRate characters per second. When the
/// line is complete and more lines follow, the next marker starts flashing.
/// </summary>
public class TextTyper : MonoBehaviour
{
	/// <summary>
	/// Flashes once a line is fully shown, when TypeOut was asked to show it.
	/// </summary>
	public GUIImageFlasher nextImage;

	[SerializeField]
	private float typeRate = 30f;

	private Text text;
	private string fullText = string.Empty;
	private bool showNextWhenDone;
	private bool isTyping;
	private float startTime;

	/// <summary>
	/// Characters per second.
	/// </summary>
	public float TypeRate {
		get { return this.typeRate; }
		set { this.typeRate = value; }
	}

	void Awake() {
		this.text = GetComponent<Text>();
	}

	/// <summary>
	/// The second argument says whether the next marker flashes once this line is fully shown.
	/// </summary>
	public void TypeOut(string text, bool showNextWhenDone) {
		this.fullText = text ?? string.Empty;
		this.showNextWhenDone = showNextWhenDone;
		this.isTyping = true;
		this.startTime = Time.realtimeSinceStartup;
		this.text.text = string.Empty;
		if (this.nextImage != null) {
			this.nextImage.Hide();
		}
	}

	/// <summary>
	/// Shows the whole line at once.
	/// </summary>
	public void Stop() {
		if (!this.isTyping) {
			return;
		}
		this.Finish();
	}

	void Update() {
		if (!this.isTyping) {
			return;
		}
		// Real time, like the next marker, so typing goes on while the game is paused by timeScale.
		int count = (int)((Time.realtimeSinceStartup - this.startTime) * this.typeRate);
		if (count >= this.fullText.Length) {
			this.Finish();
			return;
		}
		this.text.text = this.fullText.Substring(0, count);
	}

	void Finish() {
		this.isTyping = false;
		this.text.text = this.fullText;
		if (this.showNextWhenDone && this.nextImage != null) {
			this.nextImage.Go();
		}
	}
}
