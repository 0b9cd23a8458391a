/*
 * Runs the second Vulcant level and serves as its singleton. Awake checks the code tables and
 * picks one code at random. It writes the code's four characters to the code blocks and gives the
 * code and its nine key characters to the code screen. Pigs reported through OnPigMade are
 * counted, and reaching numberOfPigsToWin wins the level. A speed-run star is added if the win
 * comes soon enough after the scene starts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using DarkTonic.MasterAudio;

public class VulcantLevel2Management : NetworkBehaviour
{
	//Singleton
	private static VulcantLevel2Management instance;

	//Public references
	public CodeBlockController[] codeBlocks;
	public string [] possibleCodes;
	public string[] letterOptions;
	public CodeScreenController codeScreenController;

	//Runtime values
	private int numberOfPigs;

	//Public values
	public int numberOfPigsToWin = 2;
	public float speedStarAwardTime = 60.0f;

	//Public methods
	public static VulcantLevel2Management GetInstance()
	{
		return instance;
	}
	
	private void Awake()
	{
		// The first instance to wake becomes the singleton; later instances leave it unchanged.
		if (instance == null)
		{
			instance = this;
		}

		// possibleCodes[i] pairs with letterOptions[i]. Each code must have four characters, and
		// every one of them must appear among that entry's nine key characters so the keypad can
		// type it.
		Assert.assert(possibleCodes.Length == letterOptions.Length,"possibleCodes.Length == letterOptions.Length");
		Assert.assert(codeBlocks.Length == 4,"codeBlocks.Length == 4");
		
		for (int i = 0; i < possibleCodes.Length; i++)
		{
			string possibleCode = possibleCodes[i];
			string options = letterOptions[i];
			Assert.assert(possibleCode.Length == 4,"possibleCode.Length == 4");
			Assert.assert(options.Length == 9,"options.Length == 9");
			foreach(char c in possibleCode.ToCharArray())
			{
				Assert.assert(options.Contains(string.Empty + c),"options.Contains(c)");
			}
		}
		// Random.Range with int arguments excludes the upper bound, so random is always a valid
		// index from 0 to Length minus 1.
		int random = Random.Range(0,possibleCodes.Length);
		string chosenCode = possibleCodes[random];
		for (int j = 0; j < codeBlocks.Length; j++)
		{
			codeBlocks[j].SetCharacter(string.Empty + chosenCode.ToCharArray()[j]);
		}

		codeScreenController.SetCodeAndKeyCharacters(chosenCode,letterOptions[random]);
		numberOfPigs = 0;
	}
	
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
	
	public void OnPigMade()
	{
		if (numberOfPigs == 0)
		{
			DialogManager.GetInstance().PlayFromBeginning("onWin",false);
		}
		numberOfPigs++;
		if (numberOfPigs == numberOfPigsToWin)
		{
			OnWin();
		}
	}
	
	[Server]
	public void OnWin()
	{
		Debug.Log("Won in: " + (Time.time - SceneManagement.GetInstance().sceneStartTime));
		// For example, with speedStarAwardTime at 60, a win 45 seconds after sceneStartTime
		// records the speedRun star, while a win at 75 seconds does not.
		if (Time.time < SceneManagement.GetInstance().sceneStartTime + speedStarAwardTime)
		{
			SceneManagement.GetInstance().RecordStarAchieved("speedRun");
		}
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
