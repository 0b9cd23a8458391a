/*
 * Plays a 3D sound at this object when its rigidbody spins faster than a threshold, checking at
 * most once every timeBetweenSoundPlay seconds.
 */
using UnityEngine;

public class PlaySoundOnAngularVelocity : MonoBehaviour
{
    private float lastTimePlayed;
    private Rigidbody rigidbody;
    public string soundGroup;
    public string soundVariation;
    public float angularVelocityMagnitude = 20;
    public float timeBetweenSoundPlay = 0.5f;

    void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
    }
	
	void Start ()
	{
	}

    private void FixedUpdate()
    {
        if (Time.time < lastTimePlayed + timeBetweenSoundPlay)
        {
            return;
        }
        // The timestamp advances whether or not a sound plays, so the spin is sampled once per
        // interval.
        lastTimePlayed = Time.time;
        
        var angularVelForMag = rigidbody.angularVelocity.sqrMagnitude;
        // Comparing squared values avoids a square root: with the default 20, squared speeds above
        // 400 play.
        if (angularVelForMag > angularVelocityMagnitude * angularVelocityMagnitude)
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(soundGroup, transform, variationName: soundVariation == string.Empty ? null : soundVariation);
        }
    }
}
