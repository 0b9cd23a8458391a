/*
 * Plays the music and sound cues around a bomb that can destroy the giant shield, and reports the
 * bomb's destruction. Start runs a coroutine for the dispense sound and the suspense music. Update
 * switches to the ending clip once the bomb's z position passes 15. OnHealthExhausted sends
 * OnDestroyGiantShield to GamePlayManagement.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class BigBombForGiantShield : MonoBehaviour {

	//Runtime references
	private bool hasPlayedMusic = false;
	
	//Runtime methods
	private void OnHealthExhausted()
	{
		GamePlayManagement.GetInstance().SendMessage("OnDestroyGiantShield",SendMessageOptions.DontRequireReceiver);
	}
	
	private void Start()
	{
		StartCoroutine(_PlaySounds());
	}
	
	private IEnumerator _PlaySounds()
	{
		MasterAudio.PlaySound3DAtTransformAndForget("Level Vulcant 3 - Building - Soda Machine",transform,1.0f,null,0.0f,"Dispense");
		yield return new WaitForSeconds(2.0f);
		MasterAudio.FadePlaylistToVolume("PlaylistController - Level Music",0.0f,0);
		// The volume is first set to zero with no fade time, then brought back to full over half a
		// second as the suspense clip starts.
		MasterAudio.FadePlaylistToVolume("PlaylistController - Level Music",1.0f,0.5f);
		MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music","Music/Death Trap Suspense");
	}
	
	void Update()
	{
		//Change the music when being delivered
		if (hasPlayedMusic)
		{
			return;
		}
		else
		{
			if (transform.position.z > 15.0f)
			{
				MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music","Music/Death Trap Ending");
				// Latched, so the ending clip is triggered once rather than on every frame past z
				// 15.
				hasPlayedMusic = true;
			}
		}
	}
}
