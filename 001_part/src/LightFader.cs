using UnityEngine;

/// <summary>
/// Fades the Light on this object: opacity 1 is maxIntensity, 0 is dark. The intensity moves at
/// fadeSpeed opacity units per second.
/// </summary>
public class LightFader : MonoBehaviour
{
	public float fadeSpeed = 1f;
	public float maxIntensity = 1f;

	private Light fadedLight;
	private float targetOpacity;

	void Awake() {
		this.fadedLight = GetComponent<Light>();
		this.targetOpacity = this.fadedLight.intensity / this.maxIntensity;
	}

	public void ChangeToOpacity(float opacity) {
		this.targetOpacity = opacity;
	}

	void Update() {
		float targetIntensity = this.targetOpacity * this.maxIntensity;
		if (this.fadedLight.intensity == targetIntensity) {
			return;
		}
		this.fadedLight.intensity = Mathf.MoveTowards(this.fadedLight.intensity, targetIntensity, this.fadeSpeed * this.maxIntensity * Time.deltaTime);
	}
}
