using UnityEngine;

/// <summary>
/// Zone where a loose giant shield bomb may drift in depth without gravity.
/// </summary>
public class BigBombForGiantShieldTrigger : MonoBehaviour {

	//Runtime references
	private EntityDetection entityDetection;
	
	//Runtime methods
	private void Start()
	{
		entityDetection = GetComponent<EntityDetection>();
	}
	
	void OnTriggerStay(Collider other)
	{
		// Any other object entering the zone is ignored.
		if (other.GetComponent<BigBombForGiantShield>() == null)
		{
			//Abort, this trigger is only for bombs that are going to destroy the giant shield
			return;
		}
		TractorBeamGrabbable bombGrabbable = other.GetComponent<TractorBeamGrabbable>();
		if (bombGrabbable.IsBeingTractorBeamed())
		{
			//Abort, the tractor beam objects will take care of this
			return;
		}
		
		Rigidbody bombRigidbody = other.GetComponent<Rigidbody>();
		// Turning off gravity and freeing the z axis lets the bomb move toward the shield inside
		// the zone.
		bombRigidbody.useGravity = false;
		bombRigidbody.constraints &= ~RigidbodyConstraints.FreezePositionZ;
	}

	void OnTriggerExit(Collider other)
	{
		if (other.GetComponent<BigBombForGiantShield>() == null)
		{
			//Abort, this trigger is only for bombs that are going to destroy the giant shield
			return;
		}
		// Leaving the zone restores gravity and the z lock, and snaps the bomb back to z 0, the
		// play plane.
		Rigidbody bombRigidbody = other.GetComponent<Rigidbody>();
		bombRigidbody.useGravity = true;
		bombRigidbody.constraints |= RigidbodyConstraints.FreezePositionZ;
		Vector3 bombPosition = bombRigidbody.position;
		bombPosition.z = 0.0f;
		bombRigidbody.position = bombPosition;
	}
}
