using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the colliders that entered this object's collider or trigger until they leave or the owner
/// clears them. Only entries are recorded, so a cleared contact is not seen again until it re-enters.
/// </summary>
public class ColliderDetection : MonoBehaviour {

	private HashSet<Collider> colliders = new HashSet<Collider>();

	public IEnumerable<Collider> GetVisibleColliders() {
		// Destroyed colliders raise no exit, so they are dropped here.
		this.colliders.RemoveWhere(c => !c);
		// A copy, so the caller may destroy what it finds while iterating.
		return new List<Collider>(this.colliders);
	}

	public void ClearColliders() {
		this.colliders.Clear();
	}

	void OnDisable() {
		this.colliders.Clear();
	}

	void OnCollisionEnter(Collision collision) {
		this.colliders.Add(collision.collider);
	}

	void OnCollisionExit(Collision collision) {
		this.colliders.Remove(collision.collider);
	}

	void OnTriggerEnter(Collider other) {
		this.colliders.Add(other);
	}

	void OnTriggerExit(Collider other) {
		this.colliders.Remove(other);
	}
}
