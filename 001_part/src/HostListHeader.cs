/*
 * Shows the given title text on a host list section header.
 */
using UnityEngine;
using UnityEngine.UI;

public class HostListHeader : MonoBehaviour
{
	#region Public
	public Text titleUI;
	#endregion

	public void Init(string titleText) {
		titleUI.text = titleText;
	}

	
}
