/*
 * Runs the end of a two-team match in which each team's base has lives, and shows those lives on
 * the HUD. On the server, a bomb hit or an enemy nuke truck arrival can end the match, and the
 * shared gameOver flag makes sure only the first of these starts the end-of-game coroutine. That
 * coroutine names the other team the winner and tells GamePlayManagement. It also fires this
 * object's team-won events, sends the game-over RPC after 5 seconds and can load the next level 12
 * seconds later. On clients, two score texts are switched on, and UpdateScore rewrites them every
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class TwoWayNukeTruckMultiplayerSceneManagement : NetworkBehaviour
{
	public bool showScore;

	bool gameOver;

	public bool automaticallyJumpToNextLevel = true;
	public UnityEvent OnGreenTeamWonClient;
	public UnityEvent OnRedTeamWonClient;

	public override void OnStartClient() {
		if (showScore) {
			StandardHeliControlHUDController.GetInstance().leftScoreText.gameObject.SetActive(true);
			StandardHeliControlHUDController.GetInstance().rightScoreText.gameObject.SetActive(true);

			// Initialize here
			UpdateScore();
		}
	}

	/// <summary>
	/// The left text shows team 1's base lives and the right text shows team 2's. A team with no
	/// baseControl is skipped, so its text keeps whatever it last held.
	/// </summary>
	void UpdateScore() {
		foreach (Team team in SceneManagement.GetInstance().teams) {
			if (team.teamID == 1 && team.baseControl != null) {
				StandardHeliControlHUDController.GetInstance().leftScoreText.text = System.String.Empty + team.baseControl.baseLives;
			}
			if (team.teamID == 2 && team.baseControl != null) {
				StandardHeliControlHUDController.GetInstance().rightScoreText.text = System.String.Empty + team.baseControl.baseLives;
			}
		}
	}

	// Called from a BaseControl
	[Server]
	public void OnBombDeliveredAgainstTeam(BaseControl baseControl) {
		// After the match has ended, later bomb deliveries are ignored entirely, and no RPC is
		// sent.
		if (gameOver) return;

		RpcOnBombDeliveredAgainstTeam();

		// The match ends only when lives are exactly 0. While lives stay above zero, only the
		// empty RPC is sent.
		if (baseControl.baseLives == 0) {
			gameOver = true;
			StartCoroutine(_OnBombDeliveredAgainstTeam(baseControl));
		}
	}

	[ClientRpc]
	void RpcOnBombDeliveredAgainstTeam() {
	}

	IEnumerator _OnBombDeliveredAgainstTeam(BaseControl baseControl) {
		// The hit base belongs to the loser, so the winner is the other team. A base of team 2
		// gives winner 1, and a base of team 1 gives winner 2. Any team value other than 1 also
		// gives winner 1.
		GamePlayManagement.GetInstance().OnGameOver(baseControl.team != 1 ? 1 : 2, false);
		RpcImmediatelyOnGameOver(baseControl.team != 1 ? 1 : 2);
		GamePlayManagement.GetInstance().RpcImmediatelyOnGameOver(baseControl.team != 1 ? 1 : 2);
		
		yield return new WaitForSeconds(5);
		GamePlayManagement.GetInstance().RpcOnGameOver(baseControl.team != 1 ? 1 : 2);

		// With automatic advance, the next level loads 17 seconds after game over: 5 seconds plus
		// 12.
		if (automaticallyJumpToNextLevel) {
			yield return new WaitForSeconds(12);
			MultiplayerManagement.GetInstance().GoToNextLevel();
		}
	}

	[Server]
	public void OnEnemyNukeTruckArrived(BaseControl baseControl) {
		if (gameOver) return;

		gameOver = true;
		StartCoroutine(_OnEnemyNukeTruckArrived(baseControl));
	}

    /// <summary>
    /// This runs only on the instance that calls it, here the server. It has no ClientRpc
    /// attribute. Winner 1 fires the green event, and any other value fires the red one.
    /// </summary>
    private void RpcImmediatelyOnGameOver(int winningTeam)
    {
		if (winningTeam == 1) {
			OnGreenTeamWonClient.Invoke();
		}
		else {
			OnRedTeamWonClient.Invoke();
		}
	}

    IEnumerator _OnEnemyNukeTruckArrived(BaseControl baseControl) {
		GamePlayManagement.GetInstance().OnGameOver(baseControl.team != 1 ? 1 : 2, false);
		RpcImmediatelyOnGameOver(baseControl.team != 1 ? 1 : 2);
		GamePlayManagement.GetInstance().RpcImmediatelyOnGameOver(baseControl.team != 1 ? 1 : 2);
		
		yield return new WaitForSeconds(5);
		GamePlayManagement.GetInstance().RpcOnGameOver(baseControl.team != 1 ? 1 : 2);

		if (automaticallyJumpToNextLevel) {
			yield return new WaitForSeconds(12);
			MultiplayerManagement.GetInstance().GoToNextLevel();
		}
	}

	/// <summary>
	/// This runs every frame even when showScore is false. In that case the texts are updated but
	/// stay inactive unless something else shows them.
	/// </summary>
	void Update() {
		UpdateScore();
	}
}
