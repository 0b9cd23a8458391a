using UnityEngine;

/// <summary>
/// Flies its HelicopterController towards a target point on the server, stopping once within
/// arrivalDistance.
/// </summary>
public class HelicopterNavigator : MonoBehaviour {
	public float arrivalDistance = 1.0f;
	public Vector3 targetPosition;

	private HelicopterController helicopterController;
	private bool hasTarget;

	void Awake() {
		this.helicopterController = this.GetComponent<HelicopterController>();
	}

	/// <summary>
	/// The target's position is taken now; a target that moves later is not followed.
	/// </summary>
	public void GoToTarget(Transform target) {
		this.targetPosition = target.position;
		this.hasTarget = true;
	}

	void Update() {
		if (!this.hasTarget || !this.helicopterController.isServer) {
			return;
		}

		Vector3 heading = this.targetPosition - this.transform.position;
		heading.z = 0;
		if (heading.sqrMagnitude < this.arrivalDistance * this.arrivalDistance) {
			this.hasTarget = false;
			this.helicopterController.Move(Vector2.zero);
			return;
		}
		this.helicopterController.Move(heading.normalized);
	}
}
