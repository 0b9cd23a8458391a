using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Level trigger volume: fires onTriggered when an object with triggeringTag enters (any object when
/// the tag is empty). Levels switch it on and off through its GameObject.
/// </summary>
public class trigger_base : MonoBehaviour {

	public string triggeringTag = "Player";
	public UnityEvent onTriggered = new UnityEvent();

	void OnTriggerEnter(Collider other) {
		if (this.triggeringTag != string.Empty && other.gameObject.tag != this.triggeringTag) {
			return;
		}
		Debug.Log(gameObject.name + " triggered by " + other.gameObject.name);
		this.onTriggered.Invoke();
	}
}
