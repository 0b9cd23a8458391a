using UnityEngine;

/// <summary>
/// Sits on a child trigger and passes its trigger messages up to the parent object, so the parent's
/// scripts handle a collider that is not on the parent itself.
/// </summary>
public class TriggerForwarder : MonoBehaviour {

	void OnTriggerEnter(Collider other) {
		transform.parent.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
	}

	void OnTriggerStay(Collider other) {
		transform.parent.SendMessage("OnTriggerStay", other, SendMessageOptions.DontRequireReceiver);
	}

	void OnTriggerExit(Collider other) {
		transform.parent.SendMessage("OnTriggerExit", other, SendMessageOptions.DontRequireReceiver);
	}
}
