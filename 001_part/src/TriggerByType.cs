using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

/// <summary>
/// Server-side trigger that fires onTriggered when an object carrying one of the listed component
/// types (by name) enters, unless it belongs to teamToIgnore.
/// </summary>
public class TriggerByType : MonoBehaviour {

	public string[] types;
	public int teamToIgnore = -1;
	public UnityEvent onTriggered = new UnityEvent();

	void OnTriggerEnter(Collider other) {
		if (!NetworkServer.active) {
			return;
		}

		// A hit on a child collider counts for the entity it belongs to.
		EntityStats es = EntityStats.Get(other.gameObject);
		Component root = es != null ? (Component)es : other;
		if (es != null && es.team == this.teamToIgnore) {
			return;
		}

		foreach (string type in this.types) {
			if (root.GetComponent(type) != null) {
				Debug.Log(gameObject.name + " triggered by " + root.gameObject.name);
				this.onTriggered.Invoke();
				return;
			}
		}
	}
}
