using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The purchase window for a locked item. It only shows the offer; buying goes through the app
/// store, and nothing is unlocked or saved here.
/// </summary>
public class HatIAPWindow : MonoBehaviour
{
	public Text titleText;

	public void Open(Info info) {
		Debug.Log("HatIAPWindow: Open for " + info.name + " (" + info.id + ")");
		this.titleText.text = info.name;
		this.gameObject.SetActive(true);
	}
}
