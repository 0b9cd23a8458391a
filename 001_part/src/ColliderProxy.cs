using UnityEngine;

// Names the collider that stands for this object when the collider sits on another object.
public class ColliderProxy : MonoBehaviour {

	public Collider collider;
}
