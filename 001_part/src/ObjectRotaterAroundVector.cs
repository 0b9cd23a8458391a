using UnityEngine;

/// <summary>
/// Spins this object about its own position, around vector (in its local axes), at
/// degreesPerSecond while on.
/// </summary>
public class ObjectRotaterAroundVector : MonoBehaviour
{
	public Vector3 vector = Vector3.forward;
	public float degreesPerSecond = 360f;
	public bool isOn;

	public void TurnOn() {
		this.isOn = true;
	}

	public void TurnOff() {
		this.isOn = false;
	}

	void Update() {
		if (!this.isOn) {
			return;
		}
		this.transform.RotateAround(this.transform.position, this.transform.TransformDirection(this.vector), this.degreesPerSecond * Time.deltaTime);
	}
}
