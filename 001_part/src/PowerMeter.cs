/*
 * Colours a row of bar images as a level meter, and OnValidate previews numBarsOnTest in the
 * editor.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PowerMeter : MonoBehaviour {
	public Image[] bars;

	public int numBarsOnTest = 0;
	public Color onColor = Color.white;
	public Color offColor = Color.gray;

	public void SetAmount(int numBars) {
		if (bars == null) {
			return;
		}

		numBars = Mathf.Clamp (numBars, 0, bars.Length);
		for (int i = 0; i < bars.Length; i++) {
			if (bars [i] == null) {
				continue;
			}

			// With five bars and numBars 3, indices 0 to 2 get onColor and 3 to 4 get offColor;
			// null slots are skipped.
			if (numBars > i) {
				bars[i].color = onColor;
			} else {
				bars[i].color = offColor;
			}
		}
	}

	void OnValidate() {
		SetAmount (numBarsOnTest);
	}
}
