/*
 * A networked chicken drumstick that needs a TractorBeamGrabbable and an EntityStats on the same
 * object, both asserted in Awake. When its health runs out, it sends OnChickenDestroyed to
 * GamePlayManagement and is destroyed across the network. Touching the lunch location calls
 * setInvulnerable(true) on its EntityStats.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.Networking;

public class ChickenDrumstickController : NetworkBehaviour
{
	//Runtime references
	private TractorBeamGrabbable tractorBeamGrabbable;
	private float lastTimeTractorBeamChecked;
	private EntityStats entityStats;

	private float timeBetweenTractorBeamChecks = 0.25f;
	
	//Runtime methods
	private void Awake()
	{
		tractorBeamGrabbable = GetComponent<TractorBeamGrabbable>();
		Assert.assert(tractorBeamGrabbable != null, "tractorBeamGrabbable != null");
		
		entityStats = GetComponent<EntityStats>();
		Assert.assert(entityStats != null, "entityStats != null");
	}
	
	void Update()
	{
		if (Time.time < lastTimeTractorBeamChecked + timeBetweenTractorBeamChecks)
		{
			return;
		}
		lastTimeTractorBeamChecked = Time.time;
	}
	
	private void OnHealthExhausted()
	{
		GamePlayManagement.GetInstance().SendMessage("OnChickenDestroyed",SendMessageOptions.DontRequireReceiver);
		// NetworkServer.Destroy removes the object on the server and on every client.
		NetworkServer.Destroy(gameObject);
	}
	
	private void OnCollidedWithLunchLocation()
	{
		entityStats.setInvulnerable(true);
	}
}
