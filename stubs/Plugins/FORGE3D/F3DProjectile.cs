// Stand-in for FORGE3D's F3DProjectile as the game customised it: the bolt flies along its forward axis at `velocity`, tests its path each frame with Physics.Raycast, tells its origin ShootingController of a hit through OnTargetHit and is removed on a hit or after `lifeTime`.
using System.Reflection;
using UnityEngine;

public class F3DProjectile : MonoBehaviour {
	public enum BodyType {
		Normal
	}

	public float velocity = 100f;
	public float lifeTime = 2f;
	public float impulse;

	// The game's EntityStats and ShootingController live in the Game assembly, which Stubs cannot reference: the hit is reported by name.
	public MonoBehaviour originEntityStats;
	public MonoBehaviour originShootingController;

	public void SetBodyType(BodyType bodyType) {
	}

	void Start() {
		Destroy(gameObject, lifeTime);
	}

	void Update() {
		float step = velocity * Time.deltaTime;
		RaycastHit hit;
		if (Physics.Raycast(transform.position, transform.forward, out hit, step, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)) {
			if (originShootingController != null) {
				// OnTargetHit(originEntityStats, otherGO, otherEntityStats, forceHurtAnything, hitPosition, hitDirection, hitImpulse); the hit object's stats come from EntityStats.Get.
				MethodInfo onTargetHit = originShootingController.GetType().GetMethod("OnTargetHit");
				object otherEntityStats = onTargetHit.GetParameters()[2].ParameterType.GetMethod("Get").Invoke(null, new object[] { hit.collider.gameObject });
				onTargetHit.Invoke(originShootingController, new object[] { originEntityStats, hit.collider.gameObject, otherEntityStats, false, hit.point, transform.forward, impulse });
			}
			Destroy(gameObject);
			return;
		}
		transform.position += transform.forward * step;
	}
}
