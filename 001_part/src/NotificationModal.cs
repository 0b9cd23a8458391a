/*
 * Shows a modal with a title and, for a positive delay, hides it again after that many seconds; a
 * button tap hides it at once.
 */
using TMPro;
using UnityEngine;

public class NotificationModal : MonoBehaviour
{
	public TextMeshProUGUI titleTextUI;

	Coroutine delayedHideCoroutine = null;

	public void Show(string title, float hideAfterTime)
	{
		titleTextUI.text = title;
		gameObject.SetActive(true);
		// Stopping the earlier timer keeps a previous Show call's delay from hiding this newer
		// message early.
		if (delayedHideCoroutine != null) {
			StopCoroutine(delayedHideCoroutine);
		}
		// A zero or negative delay leaves the modal open until Hide runs.
		if (hideAfterTime > 0) {
			delayedHideCoroutine = StartCoroutine(_HideSoon(hideAfterTime));
		}
	}

	System.Collections.IEnumerator _HideSoon(float hideAfterTime)
	{
		yield return new WaitForSeconds(hideAfterTime);
		Hide();
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void ButtonTapped()
	{
		Hide();
	}
}
