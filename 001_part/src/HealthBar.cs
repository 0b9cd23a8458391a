using UnityEngine;

/// <summary>
/// Health bar floating over an entity: follows its tracker transform and shows the fill amount as
/// the x scale of its fill. Removes itself once the tracked object is gone.
/// </summary>
public class HealthBar : MonoBehaviour {

	public Transform tracker;
	public Transform fill;

	public void UpdateFillAmount(float amount) {
		Vector3 scale = this.fill.localScale;
		scale.x = Mathf.Clamp01(amount);
		this.fill.localScale = scale;
	}

	void LateUpdate() {
		if (this.tracker == null) {
			Destroy(gameObject);
			return;
		}
		transform.position = this.tracker.position;
	}
}
