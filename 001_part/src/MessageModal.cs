/*
 * Shows a title and body in a modal panel. The mode passed to Show decides whether the button
 * hides the panel or quits the application.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageModal : MonoBehaviour {
	public enum ButtonMode {
		Ok,
		Quit
	}

	public Text titleTextUI, bodyTextUI;
	/// <summary>
	/// Each Show overwrites this, so the button acts on the mode of the latest message.
	/// </summary>
	private ButtonMode buttonMode;

	public void Show(string title, string body, ButtonMode buttonMode) {
		this.buttonMode = buttonMode;
		this.titleTextUI.text = title;
		this.bodyTextUI.text = body;
		this.gameObject.SetActive(true);
	}

	public void Hide() {
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// A fatal error can only be left by quitting.
	/// </summary>
	public void ButtonTapped() {
		if (this.buttonMode == ButtonMode.Quit) {
			Application.Quit();
		} else {
			this.Hide();
		}
	}
}
