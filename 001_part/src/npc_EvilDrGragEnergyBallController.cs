/*
 * Homes the ball on the local player's helicopter every physics step, turning its velocity
 * gradually so it curves toward the target instead of snapping.
 */
using UnityEngine;

/**
* Evil Dr. Grag Energy Ball Controller
*/
public class npc_EvilDrGragEnergyBallController : MonoBehaviour
{
	private Rigidbody rigidbody;

    // public variables (for inspector)
    public float speed = 12f;
    public float acceleration = 10f;

    /**
    * Awake.
    */
    void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
    }

    /**
    * Start.
    */
    void Start()
    {
    }

	/**
	* Fixed update.
	*/
	void FixedUpdate()
	{
		HelicopterController localPlayer = SceneManagement.GetInstance().localPlayer;
		Vector3 directionToTarget = (localPlayer.transform.position - transform.position).normalized;
		// Velocity changes by at most acceleration × step per call: with 10 and a 0.02 s step,
		// that is 0.2 per step, so reversing from 12 to −12 takes 120 steps.
		rigidbody.velocity = Vector3.MoveTowards (rigidbody.velocity, directionToTarget * speed, acceleration * Time.deltaTime);
	}
}
