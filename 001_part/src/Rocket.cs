using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Server-authoritative rocket: flies straight from its launcher, explodes on its first server-side
/// collision (unless blowUpOnCollision is off) or when its time runs out, damaging, pushing and
/// dazing what it hits directly and, with falloff, damaging and pushing what is near. The object hit directly is told through NotifyOfDirectRocketHit.
/// </summary>
public class Rocket : NetworkBehaviour {

	public float speed = 15f;
	public float timeToLive = 4f;
	public float damage = 50f;
	public float impact = 30f;
	public float explosionRadius = 4f;
	public GameObject explosionParticles;
	public float causesDazeTime = 0f;
	public bool blowUpOnCollision = true;

	[SyncVar]
	private GameObject shooter;

	[SyncVar]
	private Vector3 direction = Vector3.zero;

	[SyncVar]
	private int team;

	private Rigidbody rigidbody;
	private bool isBlowingUp = false;

	public void init(GameObject shooter, Vector3 direction, int team) {
		this.shooter = shooter;
		this.direction = direction;
		this.team = team;
	}

	public void ignoreCollisionWith(GameObject other, bool ignore) {
		Physics.IgnoreCollision(GetComponent<Collider>(), other.GetComponent<Collider>(), ignore);
	}

	// Ignores other only for the first time seconds.
	public void ignoreCollisionWithFor(GameObject other, float time) {
		this.ignoreCollisionWith(other, true);
		StartCoroutine(this._CollideAgainAfter(other, time));
	}

	IEnumerator _CollideAgainAfter(GameObject other, float time) {
		yield return new WaitForSeconds(time);
		if (other != null) {
			this.ignoreCollisionWith(other, false);
		}
	}

	void Start() {
		this.rigidbody = GetComponent<Rigidbody>();

		// Without init the rocket flies along its own forward axis.
		if (this.direction == Vector3.zero) {
			this.direction = transform.forward;
		}
		transform.rotation = Quaternion.LookRotation(this.direction);
		this.rigidbody.velocity = this.direction.normalized * this.speed;

		if (isServer) {
			StartCoroutine(this._BlowUpAfterTimeToLive());
		}
		else {
			// Only the server's copy collides.
			GetComponent<Collider>().enabled = false;
		}
	}

	IEnumerator _BlowUpAfterTimeToLive() {
		yield return new WaitForSeconds(this.timeToLive);
		this.BlowUp(null);
	}

	void OnCollisionEnter(Collision other) {
		if (!isServer || !this.blowUpOnCollision) {
			return;
		}
		this.BlowUp(other.gameObject);
	}

	// A rocket with EntityStats can be shot down; it explodes where it is.
	void OnHealthExhausted() {
		this.BlowUp(null);
	}

	void BlowUp(GameObject hit) {
		if (this.isBlowingUp) {
			return;
		}
		this.isBlowingUp = true;

		EntityStats hitEntityStats = hit == null ? null : EntityStats.Get(hit);
		if (hit != null) {
			GameObject hitRoot = hitEntityStats != null ? hitEntityStats.gameObject : hit;
			hitRoot.SendMessage("NotifyOfDirectRocketHit", this, SendMessageOptions.DontRequireReceiver);
		}
		if (hitEntityStats != null) {
			hitEntityStats.ServerApplyDamage(this.shooter, transform.position, this.damage);
			if (this.causesDazeTime > 0) {
				hitEntityStats.ServerSetDazedFor(this.causesDazeTime);
			}
			PushableWithWeaponary pushable = hitEntityStats.GetComponent<PushableWithWeaponary>();
			if (pushable) {
				pushable.ServerApplyImpact(hitEntityStats.transform.position, (hitEntityStats.transform.position - transform.position).normalized, 0f, this.impact);
			}
		}

		// Linear falloff over the radius for everything else nearby; triggers are left alone.
		var affected = Physics.OverlapSphere(transform.position, this.explosionRadius, Physics.AllLayers, QueryTriggerInteraction.Ignore);
		foreach (var x in affected) {
			EntityStats xEntityStats = EntityStats.Get(x.gameObject);
			if (xEntityStats == null || xEntityStats == hitEntityStats) {
				continue;
			}
			float percentage = 1 - (Vector3.Magnitude(xEntityStats.transform.position - transform.position) / this.explosionRadius);
			if (percentage <= 0) {
				continue;
			}
			xEntityStats.ServerApplyDamage(this.shooter, transform.position, percentage * this.damage);
			PushableWithWeaponary xPushable = xEntityStats.GetComponent<PushableWithWeaponary>();
			if (xPushable) {
				xPushable.ServerApplyImpact(xEntityStats.transform.position, (xEntityStats.transform.position - transform.position).normalized, 0f, percentage * this.impact);
			}
		}

		RpcExplode();
		NetworkServer.Destroy(gameObject);
	}

	[ClientRpc]
	private void RpcExplode() {
		if (this.explosionParticles != null) {
			Instantiate(this.explosionParticles, transform.position, Quaternion.identity);
		}
	}

	// RocketInfo.rocketBodyType is of this type; no code reads a value.
	public enum BodyType {
	}
}
