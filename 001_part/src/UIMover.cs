using UnityEngine;

/// <summary>
/// A hint arrow: while active it bobs back and forth along offset, a full swing period seconds
/// long. The levels only switch its GameObject on and off.
/// </summary>
public class UIMover : MonoBehaviour
{
	public Vector3 offset = new Vector3(0f, 10f, 0f);
	public float period = 1f;

	private Vector3 startPosition;
	private float startTime;

	void Awake() {
		this.startPosition = this.transform.localPosition;
	}

	void OnEnable() {
		this.startTime = Time.time;
	}

	void OnDisable() {
		this.transform.localPosition = this.startPosition;
	}

	void Update() {
		float phase = (Time.time - this.startTime) / this.period * 2f * Mathf.PI;
		this.transform.localPosition = this.startPosition + this.offset * Mathf.Sin(phase);
	}
}
