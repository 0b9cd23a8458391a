using UnityEngine;

/// <summary>
/// A wind zone. While playing, its particles run and every rigidbody staying in its trigger is
/// pushed along the zone's forward axis with windForce.
/// </summary>
public class WindController : MonoBehaviour
{
	public float windForce = 20f;

	private ParticleSystem[] particles;
	private bool isPlaying;

	void Awake() {
		this.particles = GetComponentsInChildren<ParticleSystem>();
	}

	/// <summary>
	/// Safe to call every frame; only a change of state does anything.
	/// </summary>
	public void Play() {
		if (this.isPlaying) {
			return;
		}
		this.isPlaying = true;
		foreach (ParticleSystem ps in this.particles) {
			ps.Play();
		}
	}

	public void Stop() {
		if (!this.isPlaying) {
			return;
		}
		this.isPlaying = false;
		foreach (ParticleSystem ps in this.particles) {
			ps.Stop();
		}
	}

	void OnTriggerStay(Collider other) {
		if (!this.isPlaying) {
			return;
		}
		Rigidbody body = other.attachedRigidbody;
		if (body == null) {
			return;
		}
		body.AddForce(this.transform.forward * this.windForce);
	}
}
