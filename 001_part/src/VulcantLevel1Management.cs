/*
 * Runs the first Vulcant level. Start shows the spaceship camera and opens the initial
 * conversation; when it ends, the view moves to the main camera and the hint timer starts. Update
 * plays a hint dialog once the timer runs out, unless the outside building was already opened.
 * Each shrunk tank is counted, and reaching numberOfShrunkTanksToWin leads to a delayed win. A
 * local player who loses all lives ends the game with 2, where the win passes 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine.Networking;

public class VulcantLevel1Management : NetworkBehaviour
{
	//Given as a parameter
	public int numberOfShrunkTanksToWin = 3;
	public float timeUntilOutsideHint = 30.0f;
	
	//Runtime values
	private int numberOfTanksShrunk;
	private float startTime;
	private bool outsideBuildingOpened;

	//Runtime methods
	private void Awake()
	{
		numberOfTanksShrunk = 0;
	}
	
	private void Start()
	{
		SceneManagement.GetInstance().ShowCamera(SpaceShipController.GetInstance().camera);
		// Pushed far into the future so the hint cannot fire before OnInitialConversationFinished
		// resets it to the real time.
		startTime = Time.time + 100000.0f;
		DialogManager.GetInstance().PlayFromBeginning("initialConversation",false);
	}
	
	private void Update()
	{
		if (outsideBuildingOpened == false && Time.time > startTime + timeUntilOutsideHint)
		{
			outsideBuildingOpened = true;
			DialogManager.GetInstance().PlayFromBeginning("hint",false);
		}
	}
	
	[Server]
	public void OnInitialConversationFinished()
	{
		SceneManagement.GetInstance().TransitionFromSpaceShipToMainCamera();
		startTime = Time.time;
	}

	public void OnShrunkTank()
	{
		if (numberOfTanksShrunk == 0)
		{
			DialogManager.GetInstance().PlayFromBeginning("onWin",false);
		}
		numberOfTanksShrunk++;
		// This is an equality check, so the win fires once, when the count reaches the target.
		if (numberOfTanksShrunk == numberOfShrunkTanksToWin)
		{
			OnWin();
		}
	}
	
	public void OnFoundTankRoom()
	{
		DialogManager.GetInstance().PlayFromBeginning("foundTankRoom",false);
	}
	
	public void OnOutsideBuildingOpened()
	{
		outsideBuildingOpened = true;
	}
	
	[Server]
	public void OnWin()
	{
		StartCoroutine(_OnWin());
	}
	
	private IEnumerator _OnWin()
	{
		yield return new WaitForSeconds(3.0f);
        SceneManagement.GetInstance().SuspendControls();
        SceneManagement.GetInstance().localPlayer.CmdBrake();
		GamePlayManagement.GetInstance().OnGameOver(1,true);
		DialogManager.GetInstance().PlayFromBeginning("onWin",false);
	}

	[Server]
	public void GamePlayManagement_OnPlayerLostAllLives(HelicopterController heli)
	{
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
