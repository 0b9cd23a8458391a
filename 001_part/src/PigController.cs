/*
 * A pig that needs a TractorBeamGrabbable on the same GameObject, asserted in Awake. It can drop
 * its collider's physics material on request.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class PigController : MonoBehaviour
{
	//Runtime references
	private TractorBeamGrabbable tractorBeamGrabbable;

	//Runtime values
	private float lastTimeTractorBeamChecked;
	private float timeBetweenTractorBeamChecks = 0.25f;
	
	//Runtime methods
	private void Awake()
	{
		tractorBeamGrabbable = GetComponent<TractorBeamGrabbable>();
		Assert.assert(tractorBeamGrabbable != null, "tractorBeamGrabbable != null");
	}
	
	void Update()
	{
		if (Time.time < lastTimeTractorBeamChecked + timeBetweenTractorBeamChecks)
		{
			return;
		}
		lastTimeTractorBeamChecked = Time.time;
	}
	
	public void RemoveBounciness()
	{
		Collider col = GetComponent<Collider>();
		// With sharedMaterial set to null, the collider uses the default physics material, which
		// removes any bounce the assigned material gave it.
		col.sharedMaterial = null;
	}
}
