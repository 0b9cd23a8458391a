/*
 * A networked zone that, on the server, shrinks a normal-size Shrinkable touching its trigger, or
 * grows one that is not normal size. Candidates are filtered by component type names, team
 * numbers, canShrink, canGrow and a cooldown. Trigger callbacks go through OnTriggered, which
 * starts the _GrowOrShrink coroutine. While that coroutine runs, shrinkableTransitioning holds the
 * target, which blocks new triggers and lets Update keep the particles and beams on the target.
 * The on flag and particle emission are set locally on each instance and are not synced.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class ShrinkerGrowerController : NetworkBehaviour {

	public bool on = true;
	public bool canShrink = true;
	public bool canGrow = true;
	public UnityEvent OnGrewHeliServer;
	public UnityEvent OnShrunkHeliServer;
	public float timeBetweenGrowOrShrink = 3f;
	public float transitionTime = 0.5f;
	public string[] allowedTypes;
	public int[] allowedTeams;
	public ParticleSystem[] shrinkParticles;
	public ParticleSystem[] growParticles;

	TriggerForwarder entityDetection;
	public GameObject enabledParticles;
	float lastGrowOrShrinkTime;
	public LineRenderer[] plasmaBeams;
	Vector3 v;
	Shrinkable shrinkableTransitioning;

	void Awake() {
		// Requires a child named "Trigger" that has a TriggerForwarder component. Null beam
		// entries are skipped, and every beam starts hidden.
		entityDetection = transform.Find("Trigger").GetComponent<TriggerForwarder>();
		foreach (var l in plasmaBeams) {
			if (l == null) {
				continue;
			}
			l.gameObject.SetActive(false);
		}
	}

	public void SetOn(bool on) {
		// Returns early when the requested state is already set, so repeated calls do nothing.
		if (this.on == on) {
			return;
		}
		_SetOn(on);
	}

	// Even if we are a synched object, we want the particles and turning on and off to not be synched.
	// This works because all colliders of synced things must be off from the start
	void _SetOn(bool on) {
		this.on = on;
		if (enabledParticles != null) {
			foreach (ParticleEmitter pe in enabledParticles.GetComponentsInChildren<ParticleEmitter>()) {
				pe.emit = on;
			}
		}
	}

	void Start() {
		// Start applies the inspector value through _SetOn directly, because SetOn would return
		// early when on already matches.
		_SetOn(on);
	}

	void OnTriggered(GameObject colliderGameObject) {
		Assert.assert(isServer, "isServer");
		if (!on) {
			return;
		}

		// This uses Unity object truthiness, so a destroyed target also counts as false.
		if (shrinkableTransitioning) {
			// Previous still processing
			return;
		}

		// check if it is an entity
		GameObject colliderParentGameObject = colliderGameObject;
		// A collider on an entity's child part is mapped to the entity's root object, while a
		// collider that is not part of an entity is checked as it is.
		EntityStats es = EntityStats.Get(colliderGameObject);
		if (es != null) {
			colliderParentGameObject = es.gameObject;
		}

		// check if type of thing should be allowed
		Shrinkable shrinkable = colliderParentGameObject.GetComponent<Shrinkable>();
		if (shrinkable == null) {
			return;
		}

		// Both filters apply only to entities, and a null or empty array allows everything; types
		// are matched by component name through GetComponent(string).
		if (es != null && allowedTypes != null && allowedTypes.Length > 0) {
			bool allowed = false;
			foreach (string allowedType in allowedTypes) {
				if (es.GetComponent(allowedType) != null) {
					allowed = true;
					break;
				}
			}
			if (!allowed) {
				return;
			}
		}

		if (es != null && allowedTeams != null && allowedTeams.Length > 0) {
			bool allowed = false;
			foreach (int allowedTeam in allowedTeams) {
				if (es.team == allowedTeam) {
					allowed = true;
					break;
				}
			}
			if (!allowed) {
				return;
			}
		}

		// A normal-size target is ignored when canShrink is false, and a target of any other size
		// is ignored when canGrow is false.
		bool isNormalSize = shrinkable.IsNormalSize();
		if (isNormalSize) {
			if (!canShrink) {
				return;
			}
		}
		else {
			if (!canGrow) {
				return;
			}
		}

		// The cooldown counts from the start of the previous change: with 3 seconds and a start at
		// time 10, the next change can begin at 13. Because lastGrowOrShrinkTime starts at 0, any
		// trigger in the first 3 seconds is ignored.
		if (Time.time <lastGrowOrShrinkTime + timeBetweenGrowOrShrink) {
			return;
		}

		lastGrowOrShrinkTime = Time.time;

		StartCoroutine(_GrowOrShrink(shrinkable));
	}

	void Update() {
		if (shrinkableTransitioning != null) {
			foreach (var ps in shrinkParticles) {
				// Only x and y follow the target; each particle system keeps its own z.
				v = shrinkableTransitioning.transform.position;
				v.z = ps.transform.position.z;;
				ps.transform.position = v;
			}
			foreach (var ps in growParticles) {
				v = shrinkableTransitioning.transform.position;
				v.z = ps.transform.position.z;
				ps.transform.position = v;
			}
			foreach (var l in plasmaBeams) {
				if (l == null) {
					continue;
				}
				l.SetPosition(0, l.transform.position);
				l.SetPosition(1, shrinkableTransitioning.transform.position);
			}
		}
	}

	IEnumerator _GrowOrShrink(Shrinkable shrinkable) {
		// The coroutine starts synchronously from OnTriggered, so this reads the same size that
		// was checked there.
		bool isNormalSize = shrinkable.IsNormalSize();
		shrinkableTransitioning = shrinkable;

		DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("Common - Effects", shrinkable.transform, 1, null, 0, "Shrinky Growy");

		foreach (var l in plasmaBeams) {
			if (l == null) {
				continue;
			}
			l.gameObject.SetActive(true);
		}

		if (isNormalSize) {
			foreach (ParticleSystem ps in shrinkParticles) {
				ps.Play();
			}
			// Particles and beams play for 0.3 seconds before the size change starts.
			yield return new WaitForSeconds(0.3f);
		}
		else {
			foreach (ParticleSystem ps in growParticles) {
				ps.Play();
			}
			yield return new WaitForSeconds(0.3f);
		}

		if (isNormalSize) {
			shrinkable.Shrink(transitionTime);
		}
		else {
			shrinkable.Grow(transitionTime);
		}

		if (isNormalSize) {
			yield return new WaitForSeconds(transitionTime);
			foreach (ParticleSystem ps in shrinkParticles) {
				ps.Stop();
			}
		}
		else {
			// Growing waits transitionTime minus 0.3, so with the default of 0.5 the grow
			// particles stop 0.2 seconds after Grow is called, while shrinking waits the full
			// transitionTime.
			yield return new WaitForSeconds(transitionTime - 0.3f);
			foreach (ParticleSystem ps in growParticles) {
				ps.Stop();
			}
		}

		foreach (var l in plasmaBeams) {
			if (l == null) {
				continue;
			}
			l.gameObject.SetActive(false);
		}

		if (isNormalSize) {
			// These events are raised only on the server, because only the server starts this
			// coroutine.
			OnShrunkHeliServer.Invoke();
		}
		else {
			OnGrewHeliServer.Invoke();
		}

		shrinkableTransitioning = null;
	}

	void OnTriggerEnter(Collider other) {
		// Clients ignore contacts, so only the server decides and starts a change.
		if (!isServer) {
			return;
		}
		// On the server
		OnTriggered(other.gameObject);
	}

	void OnTriggerStay(Collider other) {
		if (!isServer) {
			return;
		}
		// On the server
		OnTriggered(other.gameObject);
	}
}
