/*
 * Plays the named variation of soundGroup in 3D at this transform.
 */
using UnityEngine;

using DarkTonic.MasterAudio;

public class AnimationEventPlaySound : MonoBehaviour {

	public string soundGroup;

	void PlaySound(string soundVariation)
	{
		MasterAudio.PlaySound3DAtTransform (soundGroup, transform, 1f, null, 0f, soundVariation);
	}
}
