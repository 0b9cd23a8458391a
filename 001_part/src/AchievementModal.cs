/*
 * Shows a one-button message panel with an optional backdrop and an optional auto-hide timer, and
 * hands a tap on its button to the caller's delegate after closing the panel. Show must run first
 * so the delegate and texts are set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class AchievementModal : MonoBehaviour
{
	public Text bodyTextUI, buttonText;
	public Image backgroundImage;

	public delegate void OnButtonTapped();
	public OnButtonTapped onButtonTapped;
	private Coroutine hideSoon;

	/// <summary>
	/// A hideAfterTime of zero or below, including the -1 default, starts no timer, so the panel
	/// stays until tapped or hidden.
	/// </summary>
	public void Show(string body, AchievementModal.OnButtonTapped onButtonTappedDelegate, float hideAfterTime = -1.0f, string buttonText = null, bool includeBackground = false) {
		bodyTextUI.text = body;

		if (buttonText != null) {
			this.buttonText.text = buttonText;
		} else {
			this.buttonText.text = "OK";
		}

		backgroundImage.gameObject.SetActive(includeBackground);
		gameObject.SetActive(true);
		onButtonTapped = onButtonTappedDelegate;
		// A hide still pending from an earlier Show does not close this one.
		if (hideSoon != null) {
			StopCoroutine(hideSoon);
		}

		if (hideAfterTime > 0) {
			hideSoon = StartCoroutine(_HideSoon(hideAfterTime));
		}
	}
	
	private IEnumerator _HideSoon(float hideAfterTime) {
		yield return new WaitForSeconds(hideAfterTime);
		Hide();
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	public void ButtonTapped() {
		// Closing before the callback means a delegate that calls Show again leaves the panel
		// open.
		gameObject.SetActive(false);
		if (onButtonTapped != null) {
			onButtonTapped();
		}
	}
}
