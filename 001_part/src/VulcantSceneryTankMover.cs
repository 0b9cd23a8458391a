/*
 * Drifts a scenery tank at a fixed velocity per second by writing its Rigidbody position. It
 * destroys the tank timeToLive seconds after Start.
 */
using UnityEngine;

public class VulcantSceneryTankMover : MonoBehaviour {
	
	//Public values
	public float timeToLive = 20.0f;
	
	//Public references
	public Vector3 velocity;

	//Runtime references
	private Rigidbody tRigidbody;
	private float startTime;
	
	//Runtime methods
	private void Awake()
	{
		tRigidbody = GetComponent<Rigidbody>();
	}
	
	private void Start()
	{
		startTime = Time.time;
	}
	
	private void Update()
	{
		tRigidbody.position += velocity*Time.deltaTime;
		if (Time.time > startTime + timeToLive)
		{
			Destroy(gameObject);
		}
	}
}
