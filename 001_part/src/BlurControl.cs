/*
 * Fades a BlurOptimized effect in after an optional delay. Start zeroes and disables the blur, a
 * coroutine later sets the target size, and Update moves blurSize toward that target each frame.
 */
using UnityEngine;
using System.Collections;
using UnityStandardAssets.ImageEffects;

[RequireComponent(typeof(BlurOptimized))]
public class BlurControl : MonoBehaviour {
	
	BlurOptimized blurOptimized;
	public bool initiallyBlur;
	bool isBlurring;
	float targetBlurSize;

	public float timeToBlur = 1f;
	public float delayInitiallyBlurringBy = 1f;
	public float finalBlurSize = 2.35f;

	void Awake () {
		blurOptimized = GetComponent<BlurOptimized> ();
	}

	void Start () {
		blurOptimized.blurSize = 0;
		blurOptimized.enabled = false;
		if (initiallyBlur) {
			StartCoroutine (_DelayBlurring ());
		}
	}

	IEnumerator _DelayBlurring () {
		yield return new WaitForSeconds (delayInitiallyBlurringBy);
		SetBlur (true);
	}

	void SetBlur (bool blur) {
		if (blur) {
			targetBlurSize = finalBlurSize;
			blurOptimized.enabled = true;
		}
		else {
			targetBlurSize =  0;
		}

	}

	void Update () {
		if (this.targetBlurSize == blurOptimized.blurSize) {
			return;
		}

		// The step is deltaTime/timeToBlur, so the rate is 1/timeToBlur units per second. With the
		// defaults, reaching 2.35 takes about 2.35 seconds.
		this.blurOptimized.blurSize = Mathf.MoveTowards (this.blurOptimized.blurSize, this.targetBlurSize, Time.deltaTime / this.timeToBlur);

		if (this.targetBlurSize == 0) {
			blurOptimized.enabled = false;
		}

	}

}
