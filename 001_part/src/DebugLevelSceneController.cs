/*
 * Sets up a debug level's saved star keys: Awake wipes every recorded star key and records one,
 * and a player trigger records three more and ends the game as a win.
 */
using UnityEngine;

public class DebugLevelSceneController : MonoBehaviour {

	void Awake () {
		// delete previous star key achievements, effectively permanently removing them
		GameManagement.GetInstance().savedData.ClearAllStarKeysAchieved ();

		GameManagement.GetInstance().savedData.AddStarKeyAchieved ("allEnemiesDestroyed", true);

	}
	
	void Start () {

	}

	void Update () {
	
	}

	/// <summary>
	/// Adds the win key and two more star keys, then ends the game with code 1, the same code the
	/// other levels' win paths use.
	/// </summary>
	public void OnPlayerTriggered () {
		Debug.Log ("MOO");
		GameManagement.GetInstance ().savedData.AddStarKeyAchieved ("win", true);
		GameManagement.GetInstance ().savedData.AddStarKeyAchieved ("allEnemiesDestroyed2", true);
		GameManagement.GetInstance ().savedData.AddStarKeyAchieved ("allEnemiesDestroyed3", true);
		GamePlayManagement.GetInstance ().OnGameOver (1, true);
	}
}
