/*
 * Calls GotReleased on a paratrooper or engineer component when the object is let go, then sends
 * GotReleased to the whole object.
 */
using UnityEngine;

public class CanBePickedUp : MonoBehaviour {
	public void OnGotReleased(){
		Debug.Log("Ongotreleased");
		npc_paratrooper paratrooperScript = GetComponent<npc_paratrooper>();
		if (paratrooperScript != null) {
			paratrooperScript.GotReleased();
		}
		npc_engineer engineerScript = GetComponent<npc_engineer>();
		if (engineerScript != null) {
			engineerScript.GotReleased();
		}

        // DontRequireReceiver stops Unity logging an error when no component has GotReleased.
        SendMessage("GotReleased", SendMessageOptions.DontRequireReceiver);
    }
}
