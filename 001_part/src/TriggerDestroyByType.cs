using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Server-side trigger that destroys entering objects carrying one of the listed component types
/// (by name), except those of teamToNotDestroy.
/// </summary>
public class TriggerDestroyByType : MonoBehaviour {

	public string[] types;
	public int teamToNotDestroy = -1;

	void OnTriggerEnter(Collider other) {
		if (!NetworkServer.active) {
			return;
		}

		// A hit on a child collider destroys the whole entity.
		EntityStats es = EntityStats.Get(other.gameObject);
		Component root = es != null ? (Component)es : other;
		if (es != null && es.team == this.teamToNotDestroy) {
			return;
		}

		foreach (string type in this.types) {
			if (root.GetComponent(type) != null) {
				Debug.Log(gameObject.name + " destroying " + root.gameObject.name);
				NetworkServer.Destroy(root.gameObject);
				return;
			}
		}
	}
}
