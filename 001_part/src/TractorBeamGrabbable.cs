using UnityEngine;

/// <summary>
/// Marks an object a helicopter's tractor beam can carry, and holds whether a beam has it now.
/// The beam sets the flag through the pickup and release messages.
/// </summary>
public class TractorBeamGrabbable : MonoBehaviour {

	private bool isBeingTractorBeamed;

	public bool IsBeingTractorBeamed() {
		return this.isBeingTractorBeamed;
	}

	void OnPickedUp() {
		this.isBeingTractorBeamed = true;
	}

	void OnGotReleased() {
		this.isBeingTractorBeamed = false;
	}
}
