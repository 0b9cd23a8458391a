/*
 * Runs the second Earth level around a single ATM object. Start shows the main camera, plays the
 * local player's spawn particles and opens the intro conversation. Finding the ATM pauses gameplay
 * for a conversation, and OnATMFoundFinished resumes it. On a win the ATM is removed with pooled
 * particles and a sound, the local player's tractor beam is released, and one second later the
 * game ends as a win and the onWin conversation starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Networking;
using DarkTonic.MasterAudio;

public class EarthLevel2Management : NetworkBehaviour {

	public GameObject atm;
	public GameObject spawnParticlesPrefab;

	// Use this for initialization
	void Start () {
		SceneManagement.GetInstance().ShowCamera (SceneManagement.GetInstance().GetMainCamera());

		SceneManagement.GetInstance ().localPlayer.CmdShowSpawnParticles ();

		DialogManager.GetInstance ().PlayFromBeginning ("initialConversation");
	}

	[Server]
	public void OnWin () {
		// The particles and the sound take the ATM's position and transform before Destroy removes
		// it.
		F3DPool.instance.Spawn (spawnParticlesPrefab.transform, atm.transform.position, Quaternion.identity);
		MasterAudio.PlaySound3DAtTransform ("Common - Effects", atm.transform, 1f, null, 0f, "NPC Spawn");
		Destroy (atm);
		SceneManagement.GetInstance ().localPlayer.ReleaseTractorBeam ();
		StartCoroutine (_OnWin ());
	}

	IEnumerator _OnWin () {
		yield return new WaitForSeconds (1f);
		// Unlike EarthLevel1Management.OnWin, the game ends before the onWin conversation starts,
		// one second after the ATM is destroyed.
		GamePlayManagement.GetInstance ().OnGameOver (1, true);
		
		DialogManager.GetInstance ().PlayFromBeginning ("onWin");	
	}

	[Server]
	public void OnFoundATM () {
		// Pauses gameplay for the atmFound conversation; OnATMFoundFinished resumes it.
		SceneManagement.GetInstance ().PauseGamePlay ();
		DialogManager.GetInstance ().PlayFromBeginning ("atmFound");
	}

	void OnATMFoundFinished () {
		SceneManagement.GetInstance ().ResumeGamePlay ();
	}

    #region network functions

    [Server]
	public void GamePlayManagement_OnPlayerLostAllLives (HelicopterController heli) {
		// Only the local player's loss ends the game, with code 2.
		if (heli == SceneManagement.GetInstance().localPlayer) {
			GamePlayManagement.GetInstance().OnGameOver (2, true);	
		}
	}

	[Client]
	private void GamePlayManagement_OnWin() {
		if (!NetworkClient.active) {
			Debug.LogWarning("[Client] function 'System.Void EarthLevel2Management::GamePlayManagement_OnWin()' called on server");
			return;
		}
	}
	#endregion

	#region network virtuals
	private void UNetVersion () {
    }

    public override bool OnSerialize (NetworkWriter writer, bool forceAll) {
        return false;
    }

    public override void OnDeserialize (NetworkReader reader, bool initialState) {
    }
    #endregion
}
