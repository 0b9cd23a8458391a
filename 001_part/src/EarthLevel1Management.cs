/*
 * Runs the first Earth level. Start shows the main camera, asks the local player to play its spawn
 * particles and opens the intro conversation. Server-side handlers pause gameplay while the big
 * button conversation plays, play the button-pushed conversation one second after a push, and end
 * the game as a win. The client-side win handler records a speed star when the win comes within
 * speedStarAwardTime seconds of the scene start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class EarthLevel1Management : NetworkBehaviour {

	public float speedStarAwardTime = 45f; // time to finish level in order to get the speed star

	// Use this for initialization
	void Start () {
		SceneManagement.GetInstance().ShowCamera (SceneManagement.GetInstance().GetMainCamera());

		SceneManagement.GetInstance ().localPlayer.CmdShowSpawnParticles ();

		DialogManager.GetInstance ().PlayFromBeginning ("initialConversation");
	}

	[Server]
	public void OnWin () {
		// Plays onWin and ends the game with code 1 in the same call.
		DialogManager.GetInstance ().PlayFromBeginning ("onWin");
		GamePlayManagement.GetInstance ().OnGameOver (1, true);
	}

	[Server]
	public void OnFoundBigButton () {
		// Pauses gameplay for the conversation; OnFoundBigButtonFinished resumes it.
		SceneManagement.GetInstance ().PauseGamePlay ();
		DialogManager.GetInstance ().PlayFromBeginning ("buttonFound");
	}

	public void OnFoundBigButtonFinished () {
		SceneManagement.GetInstance ().ResumeGamePlay ();
	}

	[Server]
	public void OnBigButtonPushed () {
		StartCoroutine (_OnBigButtonPushed ());
	}

	IEnumerator _OnBigButtonPushed () {
		yield return new WaitForSeconds (1);
		
		DialogManager.GetInstance ().PlayFromBeginning ("buttonPushed");	
	}

	[Server]
	public void OnWinStoryFinished () {
		// Resumes gameplay before ending the game with the win code 1.
		SceneManagement.GetInstance ().ResumeGamePlay ();
		GamePlayManagement.GetInstance ().OnGameOver (1, true);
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
			Debug.LogWarning("[Client] function 'System.Void EarthLevel1Management::GamePlayManagement_OnWin()' called on server");
			return;
		}

		// Example: with the scene started at Time.time 10 and speedStarAwardTime 45, a win before
		// 55 records speedRun.
		if (Time.time < SceneManagement.GetInstance ().sceneStartTime + speedStarAwardTime) {
			SceneManagement.GetInstance ().RecordStarAchieved ("speedRun");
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
