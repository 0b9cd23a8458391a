/*
 * Runs the story and finale of the third Vulcant level. After the initial conversation hands over
 * to the main camera, ringing the doorbell plays a dialog, and the end of that dialog sends the
 * lava mover to waypoint 1. A destroyed chicken plays a burned dialog unless OnChickenDelivered
 * was called first. OnDestroyGiantShield, the message name that BigBombForGiantShield sends, runs
 * a timed sequence: explosions, a move and fade-out of the shield camera, then the win and a flag
 * for campaign level selection.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine.Networking;

public class VulcantLevel3Management : NetworkBehaviour
{
	//Runtime references
	public Camera giantShieldCamera;
	public GameObject[] destructionOfGiantShieldExplosions;
	public GameObject giantShieldHorizontalWarp;
	public GameObject giantShieldVerticalWarp;
	public GameObject giantShieldOutside;
	public Mover lava;
	
	//Public references
	public AmbientSound giantShieldAmbientSound;

	//Runtime values
	private bool chickenDelivered;

	//Runtime methods
	private void Start()
	{
		SceneManagement.GetInstance().ShowCamera(SpaceShipController.GetInstance().camera);
		DialogManager.GetInstance().PlayFromBeginning("initialConversation",false);
	}
	
	[Server]
	public void OnInitialConversationFinished()
	{
		SceneManagement.GetInstance().TransitionFromSpaceShipToMainCamera();
	}

	public void OnDoorBell()
	{
		DialogManager.GetInstance().PlayFromBeginning("doorbellPushed",false);
	}
	
	public void OnDoorBellPushedConversationFinished()
	{
		lava.GoToWaypoint(1);
	}
	
	public void OnChickenDestroyed()
	{
		// Once the chicken is delivered, later destruction of it no longer plays the burned
		// dialog.
		if (chickenDelivered)
		{
			return;
		}
		DialogManager.GetInstance().PlayFromBeginning("chickenBurned",false);
	}
	
	public void OnChickenDelivered()
	{
		chickenDelivered = true;
	}
	
	public void OnDestroyGiantShield()
	{
		StartCoroutine(_OnDestroyGiantShield());
	}

	private IEnumerator _OnDestroyGiantShield()
	{
		MasterAudio.PlaySound3DAtTransform("Level Vulcant 3 - Explosion - Giant Shield Breaking Apart",giantShieldAmbientSound.transform);
		giantShieldAmbientSound.enabled = false;
		foreach (ParticleSystem ps in giantShieldHorizontalWarp.GetComponentsInChildren<ParticleSystem>())
		{
			ps.Stop();
		}
		int i = 0;
		foreach (GameObject explosion in destructionOfGiantShieldExplosions)
		{
			MasterAudio.PlaySound3DAtTransform("Level Vulcant 3 - Explosion - Giant Bomb",explosion.transform);
			foreach (ParticleSystem ps in explosion.GetComponentsInChildren<ParticleSystem>())
			{
				ps.Play();
			}
			// The first explosion is followed by a 1 second pause and each later one by 0.2
			// seconds. For example, five explosions take 1.8 seconds before the final 1 second
			// wait.
			if (i == 0)
			{
				yield return new WaitForSeconds(1.0f);
			}
			else
			{
				yield return new WaitForSeconds(0.2f);
			}
			// The vertical warp is hidden after the first explosion's pause; later passes repeat
			// the same call.
			giantShieldVerticalWarp.SetActive(false);
			i++;
		}
		yield return new WaitForSeconds(1.0f);
		SceneManagement.GetInstance().ShowCamera(giantShieldCamera);
		AmbientSound giantShieldCameraAudio = giantShieldCamera.GetComponent<AmbientSound>();
		giantShieldCameraAudio.enabled = true;
		Mover giantShieldCameraMover = giantShieldCamera.GetComponent<Mover>();
		giantShieldCameraMover.GoToWaypoint(1);
		yield return new WaitForSeconds(3.0f);
		// Turns the fade state off on every NetworkFadeControl under the outside shield object.
		foreach (NetworkFadeControl networkFadeControl in giantShieldOutside.GetComponentsInChildren<NetworkFadeControl>())
		{
			networkFadeControl.SetFadeState(false);
		}
		giantShieldCameraAudio.enabled = false;
		MasterAudio.PlaySound3DAtTransformAndForget("Level Vulcant 3 - Building - Giant Shield",giantShieldCamera.transform,1.0f,null,0.0f,"Shutdown");
		yield return new WaitForSeconds(4.0f);
        GamePlayManagement.GetInstance().OnGameOver(1, true);
		DialogManager.GetInstance().PlayFromBeginning("onWin",false);
		// Sets turnOffGiantShield on the campaign selection state when that singleton exists;
		// without it, the flag is not recorded and an error is logged.
		CampaignLevelSelectionState clss = CampaignLevelSelectionState.GetInstance();
		if (clss != null)
		{
			clss.turnOffGiantShield = true;
		}
		else
		{
			Debug.LogError("CampaignLevelSelectionState instance does not exist!");
		}
	}

	[Server]
	public void GamePlayManagement_OnPlayerLostAllLives(HelicopterController heli)
	{
		// Only the local player's helicopter ends the game here, passing 2.
		if (heli == SceneManagement.GetInstance().localPlayer)
		{
			GamePlayManagement.GetInstance().OnGameOver(2,true);
		}
	}
	
	[Client]
	private void GamePlayManagement_OnWin()
	{
	}
}
