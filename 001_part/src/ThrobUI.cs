using UnityEngine;

/// <summary>
/// Draws attention to a button: while on, its scale swells to throbScale and back, throbsPerSecond
/// times a second. TurnOff puts the original scale back.
/// </summary>
public class ThrobUI : MonoBehaviour
{
	public float throbScale = 1.2f;
	public float throbsPerSecond = 1.5f;

	private Vector3 originalScale;
	private bool isOn;
	private float startTime;

	void Awake() {
		this.originalScale = this.transform.localScale;
	}

	public void TurnOn() {
		this.isOn = true;
		this.startTime = Time.time;
	}

	public void TurnOff() {
		this.isOn = false;
		this.transform.localScale = this.originalScale;
	}

	void Update() {
		if (!this.isOn) {
			return;
		}
		// 0 at the start of each throb, 1 at its middle.
		float swell = 0.5f - 0.5f * Mathf.Cos((Time.time - this.startTime) * this.throbsPerSecond * 2f * Mathf.PI);
		this.transform.localScale = this.originalScale * (1f + (this.throbScale - 1f) * swell);
	}
}
