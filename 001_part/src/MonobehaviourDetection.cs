using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the components of type typeName (set in the inspector, e.g. "EngineerStation") whose
/// objects are inside this trigger.
/// </summary>
public class MonobehaviourDetection : MonoBehaviour {

	public string typeName = "EngineerStation";

	private HashSet<MonoBehaviour> detected = new HashSet<MonoBehaviour>();

	public IEnumerable<MonoBehaviour> GetVisible() {
		// Destroyed or deactivated objects raise no exit, so they are dropped here.
		this.detected.RemoveWhere(m => !m || !m.gameObject.activeInHierarchy);
		return this.detected;
	}

	void OnDisable() {
		this.detected.Clear();
	}

	MonoBehaviour Find(Collider other) {
		// A child collider of an entity is looked up on the entity.
		MonoBehaviour found = other.GetComponent(this.typeName) as MonoBehaviour;
		if (found == null) {
			EntityStats es = EntityStats.Get(other.gameObject);
			if (es != null) {
				found = es.GetComponent(this.typeName) as MonoBehaviour;
			}
		}
		return found;
	}

	void OnTriggerEnter(Collider other) {
		MonoBehaviour found = this.Find(other);
		if (found != null) {
			this.detected.Add(found);
		}
	}

	void OnTriggerExit(Collider other) {
		MonoBehaviour found = this.Find(other);
		if (found != null) {
			this.detected.Remove(found);
		}
	}
}
