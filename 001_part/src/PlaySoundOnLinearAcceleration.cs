/*
 * Plays a 3D sound when a rigidbody's velocity changes sharply between physics steps. Acceleration
 * is estimated from successive velocities, and a cooldown limits playback.
 */
using UnityEngine;

public class PlaySoundOnLinearAcceleration : MonoBehaviour
{
    private float lastTimePlayed;
    private Rigidbody rigidbody;
    public string soundGroup;
    public string soundVariation;
    public float accelerationMagnitude = 50;
    public float timeBetweenSoundPlay = 1f;
    private Vector3 lastVelocity;

    void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
    }
	
	// Use this for initialization
	void Start ()
    {
	    lastVelocity = rigidbody.velocity;
	}

    private void FixedUpdate()
    {
        // The velocity change over one step is squared and divided by the step twice, giving
        // squared acceleration: a change of 1.2 over 0.02 s gives 60, above the default 50.
        var sqrAcceleration = (rigidbody.velocity - lastVelocity).sqrMagnitude / Time.fixedDeltaTime / Time.fixedDeltaTime;
        if (sqrAcceleration > accelerationMagnitude * accelerationMagnitude && Time.time > lastTimePlayed + timeBetweenSoundPlay)
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(soundGroup, transform, variationName: soundVariation == string.Empty ? null : soundVariation);

            // The cooldown restarts only when a sound plays.
            lastTimePlayed = Time.time;
        }
        lastVelocity = rigidbody.velocity;
    }
}
