/*
 * Server-authoritative projectile that flies off with a synced start velocity and explodes once,
 * either on its first collision or a quarter second after its health runs out. The server damages
 * the unit it hit at full strength. It then damages other units in explosionRadius, scaled by
 * distance, and may set them on fire and push them. Next it tells clients by RPC to show the blast
 * and hide the body. Both sides detach and fade the trail before the server destroys the networked
 * object. init has to run after Awake and before Start, because Awake resets the body type and
 * Start reads the synced fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

public class Bomb : NetworkBehaviour {
	public float explosionRadius = 6f;
	public float maximumDamage = 100f;
	public float impact = 50f;
	public float timeLetTrailFinish = 1f;
	private GameObject ignoreGameObject;
	public GameObject mediumExplosionParticles;

	private GameObject bodyMesh;
	private GameObject trailRenderer;

	private Rigidbody rigidbody;

	/// <summary>
	/// Seconds of burning applied to each damaged unit; 0 or less turns fire off.
	/// </summary>
	public float lightStuffOnFirePeriod = 0f;

	/// <summary>
	/// Zero means no launch velocity was given, and Start then falls back to the transform's
	/// forward vector.
	/// </summary>
	[SyncVar]
	private Vector3 initialVelocity = Vector3.zero;

	[SyncVar]
	int team;

	[SyncVar]
	public GameObject shooter;

	[SyncVar]
	private BodyType bodyType = BodyType.Normal;

	/// <summary>
	/// Makes this bomb pass through the given object. If the object has no Collider of its own, a
	/// ColliderProxy's collider is used instead. A null object, or one with neither, is left alone.
	/// </summary>
	public void ignoreCollisionWith(GameObject other){
		if (other == null) {
			return;
		}
		Collider otherCollider=other.GetComponent<Collider>();
		if (otherCollider == null) {
			ColliderProxy colliderProxy = other.GetComponent<ColliderProxy>();
			if (colliderProxy != null) {
				otherCollider=colliderProxy.collider;
			}
		}
		if (otherCollider != null) {
			Physics.IgnoreCollision(GetComponent<Collider> (), otherCollider);
		}
	}

	/// <summary>
	/// Looks up the body variants by child name; a missing child throws here. The bomb starts as
	/// Normal until Start applies the synced body type.
	/// </summary>
	void Awake(){
		normalBody = transform.Find ("Normal Body").gameObject;
		miniBody = transform.Find ("Mini Body").gameObject;
		floatingBody = transform.Find ("Floating Body").gameObject;
		fireBody = transform.Find ("Floating Body").gameObject;
		fastDropBody = transform.Find ("Fast Drop Body").gameObject;

		SetBodyType (BodyType.Normal);
		bodyType = BodyType.Normal;
	}

	/// <summary>
	/// Hides the body variants, shows the chosen one and caches its Mesh and optional Trail
	/// children, which RpcDestroy and _DestroySoon use later. An unknown type logs an error and
	/// leaves bodyMesh and trailRenderer as they were.
	/// </summary>
	public void SetBodyType(BodyType bodyType){
		normalBody.gameObject.SetActive (false);
		miniBody.gameObject.SetActive (false);
		floatingBody.gameObject.SetActive (false);

		GameObject selectedBody;
		if (bodyType == BodyType.Normal) {
			selectedBody = normalBody;
		} else if (bodyType == BodyType.Mini) {
			selectedBody = miniBody;
		} else if (bodyType == BodyType.Floating) {
			selectedBody = floatingBody;
		} else if (bodyType == BodyType.Fire) {
			selectedBody = fireBody;
		} else if (bodyType == BodyType.FastDrop) {
			selectedBody = fastDropBody;
		} else {
			selectedBody = null;
			Debug.LogError ("Rocket.SetBodyType with unknown type " + bodyType);
			return;
		}
		selectedBody.SetActive (true);

		bodyMesh = selectedBody.transform.Find ("Mesh").gameObject;
		bodyMesh.SetActive (true);


		trailRenderer = selectedBody.transform.Find ("Trail") != null ? selectedBody.transform.Find ("Trail").gameObject : null;
		if (trailRenderer != null) {
			trailRenderer.SetActive (true);
		}
	}

	void Start(){
		rigidbody = gameObject.GetComponent<Rigidbody> ();

		SetBodyType (bodyType);

		// A zero synced velocity means init gave none, so the bomb launches along its forward axis
		// as scaled by the transform.
		if (initialVelocity == Vector3.zero) {
			initialVelocity = transform.TransformVector (Vector3.forward);
		}
		// Random spin in rad/s: yaw between -3 and 3, and roll between -5 and -2.
		rigidbody.angularVelocity=new Vector3(0,UnityEngine.Random.Range(-3f,3f),-UnityEngine.Random.Range(2f,5f));
		rigidbody.velocity=initialVelocity;


		if (isServer) {
		} else {
			// Clients never resolve hits, so their collider is off and they only move the body
			// until RpcDestroy arrives.
			GetComponent<Collider>().enabled = false;
		}
	}

	public void init(GameObject shooter,Vector3 initialVelocity,int team){
		init (shooter, initialVelocity, team,BodyType.Normal);
	}

	/// <summary>
	/// Sets the synced fields. Awake has already reset bodyType, and Start reads bodyType and
	/// initialVelocity, so the call belongs between them.
	/// </summary>
	public void init(GameObject shooter,Vector3 initialVelocity,int team,BodyType bodyType){
		this.bodyType = bodyType;
		this.shooter=shooter;
		this.initialVelocity = initialVelocity;
		this.team=team;
	}

	/// <summary>
	/// Guards the explosion so a second contact or a later health timeout cannot apply damage
	/// again.
	/// </summary>
	bool isBlowingUp=false;
	void OnCollisionEnter(Collision other){

		if (!isServer) {
			return;
		}
		if (isBlowingUp) {
			return;
		}
		isBlowingUp = true;
		if(other!=null && other.gameObject == ignoreGameObject) {
			return;
		}
		// other is null when the health timeout triggers the blast, so nobody takes a direct hit
		// and only the area pass runs.
		EntityStats otherEntityStats = other == null ? null : EntityStats.Get(other.gameObject);
		// Holds units already damaged, so each unit is hit at most once per explosion.
		HashSet<EntityStats> damaged = new HashSet<EntityStats>();
		if (otherEntityStats != null) {
			damaged.Add(otherEntityStats);
			otherEntityStats.ServerApplyDamage(shooter, transform.position, maximumDamage);
			if (lightStuffOnFirePeriod > 0){
				otherEntityStats.ServerSetOnFire(lightStuffOnFirePeriod);
			}

  	        // Pushes the hit unit away from the bomb's centre.
  	        Vector3 impactDirection = (otherEntityStats.transform.position - transform.position);

			PushableWithWeaponary  otherPushableWithWeaponaryComponent = otherEntityStats.GetComponent<PushableWithWeaponary>();
			if(otherPushableWithWeaponaryComponent && rigidbody!=null){
				otherPushableWithWeaponaryComponent.ServerApplyImpact(other.gameObject.transform.position,impactDirection.normalized, 0f ,impact);
			}
		}

		// A layer mask of -1 checks every layer; trigger colliders are left out.
		var affected = Physics.OverlapSphere(transform.position, explosionRadius ,-1,QueryTriggerInteraction.Ignore);

		foreach(var x in affected) {
            EntityStats xEntityStats = EntityStats.Get(x.gameObject);
			// A unit is hit once, however many of its colliders are in the blast, and the directly
			// hit unit is not damaged a second time by it.
			if (xEntityStats == null || !damaged.Add(xEntityStats)) {
				continue;
			}

			// Falloff is linear to the unit's transform position. With radius 6 and maximumDamage
			// 100, a unit 3 away gets 1 - 3/6 = 0.5, which is 50 damage and half the impact. A
			// unit whose collider reaches the sphere but whose position lies 6 or more away gets 0
			// or less and is skipped.
			var distance = Vector3.Magnitude(xEntityStats.gameObject.transform.position - transform.position);

			var percentage = 1 - (distance / explosionRadius);
			if (percentage <= 0) {
				continue;
			}

			xEntityStats.ServerApplyDamage (shooter, transform.position, percentage * maximumDamage);
			if (lightStuffOnFirePeriod > 0){
				xEntityStats.ServerSetOnFire(lightStuffOnFirePeriod);
			}

			Vector3 impactDirection = (x.gameObject.transform.position - transform.position);

			PushableWithWeaponary  xPushableWithWeaponary = xEntityStats.gameObject.GetComponent<PushableWithWeaponary>();
			if(xPushableWithWeaponary){
				xPushableWithWeaponary.ServerApplyImpact(x.gameObject.transform.position,impactDirection.normalized,0f, percentage * impact);
			}
		}

		// Clients show the blast themselves; the server then runs its own cleanup.
		RpcDestroy ();

		StartCoroutine (_DestroySoon ());
	}

	/// <summary>
	/// The trail is unparented so it outlives the bomb. Its emitters are stopped so live particles
	/// can fade for timeLetTrailFinish seconds before it is destroyed. Only the server removes the
	/// networked bomb.
	/// </summary>
	private IEnumerator _DestroySoon(){
		isDead=true;
		if (trailRenderer) {
			trailRenderer.transform.parent=null;
			ParticleSystem[] particleSystems=trailRenderer.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem particleSystem in particleSystems){
				particleSystem.Stop();
			}
		}
		yield return new WaitForSeconds (timeLetTrailFinish);
		if (trailRenderer) {
			Destroy (trailRenderer);
		}
		if (isServer) {
			NetworkServer.Destroy (gameObject);
		}
	}

	[ClientRpc]
	private void RpcDestroy(){
		// Explosion effect comes from the pool at the bomb's current position.
		F3DPool.instance.Spawn (mediumExplosionParticles.transform,transform.position,Quaternion.identity,null);
		bodyMesh.SetActive (false);
		GetComponent<Collider>().enabled=false;
		StartCoroutine (_DestroySoon ());
	}

	/// <summary>
	/// Server only: waits 0.25 s, then explodes with no direct target.
	/// </summary>
	protected void OnHealthExhausted(){
		Assert.assert (isServer, "isServer");
		StartCoroutine (_OnHealthExhausted ());
	}

	private IEnumerator _OnHealthExhausted(){
		yield return new WaitForSeconds (0.25f);

		OnCollisionEnter(null);
	}

	private bool isDead=false;

	private GameObject normalBody;
	private GameObject miniBody;
	private GameObject floatingBody;
	private GameObject fireBody;
	private GameObject fastDropBody;

	public enum BodyType:int{
		Normal=0,
		Mini=1,
		Floating,
		Fire,
		FastDrop
	}
}
