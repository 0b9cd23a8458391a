using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Level trigger volume: fires onTriggered when the player enters. Levels switch it on and off
/// through its GameObject.
/// </summary>
public class trigger_base : MonoBehaviour {

	public UnityEvent onTriggered = new UnityEvent();

	void OnTriggerEnter(Collider other) {
		if (other.gameObject.tag != "Player") {
			return;
		}
		Debug.Log(gameObject.name + " triggered by " + other.gameObject.name);
		this.onTriggered.Invoke();
	}
}
