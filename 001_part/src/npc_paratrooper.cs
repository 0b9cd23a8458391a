using UnityEngine;

/// <summary>
/// Paratrooper that can be carried by a tractor beam: it counts as falling from the moment it is
/// dropped until it lands on something that is not a wall.
/// </summary>
public class npc_paratrooper : MonoBehaviour {

	private bool falling = true;

	public bool IsFalling() {
		return this.falling;
	}

	public void GotReleased() {
		Debug.Log(gameObject.name + " released");
		this.falling = true;
	}

	void OnCollisionEnter(Collision collision) {
		if (collision.gameObject.GetComponent<Wall>() != null || collision.gameObject.tag == "Player") {
			return;
		}
		this.falling = false;
	}
}
