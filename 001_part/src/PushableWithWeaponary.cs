using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Lets shots, blasts and bosses knock this object about: an impact changes its Rigidbody's velocity
/// along the hit direction, by the impulse (and force over one physics step) over its mass.
/// </summary>
public class PushableWithWeaponary : NetworkBehaviour {

	public float rigidBodyMultiplier = 1f;

	private Rigidbody rigidbody;

	void Awake() {
		this.rigidbody = GetComponent<Rigidbody>();
	}

	[Command]
	public void CmdApplyImpact(Vector3 position, Vector3 direction, float force, float impulse) {
		this.ServerApplyImpact(position, direction, force, impulse);
	}

	// position is where the hit landed; with no physics solver it adds no spin, only the push.
	[Server]
	public void ServerApplyImpact(Vector3 position, Vector3 direction, float force, float impulse) {
		if (this.rigidbody == null || this.rigidbody.isKinematic) {
			return;
		}
		float push = (force * Time.fixedDeltaTime + impulse) * this.rigidBodyMultiplier / this.rigidbody.mass;
		// A helicopter sets its own velocity each frame, so it takes the push as outside velocity.
		HelicopterController helicopter = GetComponent<HelicopterController>();
		if (helicopter != null) {
			helicopter.externalVelocity += direction.normalized * push;
		} else {
			this.rigidbody.velocity += direction.normalized * push;
		}
	}
}
