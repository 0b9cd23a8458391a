/*
 * Shows a titled message panel that closes from its button or, given a positive delay, by itself
 * after that many seconds. Each Show cancels any timer left from the previous one.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class AlertModal : MonoBehaviour {
	public Text bodyTextUI, titleTextUI;
	Coroutine delayedHideCoroutine;

	/// <summary>
	/// The default delay of zero keeps the panel open until Hide.
	/// </summary>
	public void Show(string title, string body, float hideAfterTime = 0f) {
		titleTextUI.text = title;
		bodyTextUI.text = body;

		gameObject.SetActive(true);

		if (delayedHideCoroutine != null) {
			StopCoroutine(delayedHideCoroutine);
		}
		if (hideAfterTime > 0) {
			delayedHideCoroutine = StartCoroutine(_HideSoon(hideAfterTime));
		}
	}

	IEnumerator _HideSoon(float hideAfterTime) {
		yield return new WaitForSeconds(hideAfterTime);
		Hide();
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	public void ButtonTapped() {
		Hide();
	}
}
