/*
 * Moves an object at a constant velocity in units per second and destroys it timeToLive seconds
 * after Start. For example, a velocity of (0,0,2) over 20 seconds covers 40 units.
 */
using UnityEngine;

public class ConveyorController : MonoBehaviour {

	//Public references
	public Vector3 velocity;
	private float startTime;
	
	//Public values
	public float timeToLive = 20.0f;
	
	//Runtime methods
	private void Awake()
	{
	}
	
	private void Start()
	{
		startTime = Time.time;
	}
	
	private void Update()
	{
		transform.position += velocity*Time.deltaTime;
		if (Time.time > startTime + timeToLive)
		{
			Destroy(gameObject);
		}
	}
}
