/*
 * Keeps a two-team bomb score for a multiplayer level. Both scores start at 3 as SyncVars, and the
 * server lowers team 1's or team 2's score for each delivered bomb. Clients redraw the HUD score
 * texts every frame, so the texts follow the synced values as they arrive. When either score
 * reaches 0, a game-over latch is set. A coroutine then reports the result after one second and
 * loads the next level twelve seconds after that.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class MultiplayerLevelNotRocketLeague : NetworkBehaviour
{
    [SyncVar]
    public int leftScore = 3;

    [SyncVar]
    public int rightScore = 3;

    private bool gameOver = false;

    private void Start()
    {
    }

    public override void OnStartClient()
    {
        StandardHeliControlHUDController.GetInstance().EnableEntityReleaseButton(false);
        StandardHeliControlHUDController.GetInstance().leftScoreText.gameObject.SetActive(true);
        StandardHeliControlHUDController.GetInstance().rightScoreText.gameObject.SetActive(true);
        UpdateScore();
    }

    private void UpdateScore()
    {
        StandardHeliControlHUDController.GetInstance().leftScoreText.text = string.Empty + leftScore;
        StandardHeliControlHUDController.GetInstance().rightScoreText.text = string.Empty + rightScore;
    }

    [Server]
    public void OnBombDeliveredAgainstTeam(int teamID)
    {
        Debug.Log("BOMBED " + teamID);

        // Once the latch is set, further bombs still log but change no score.
        if (gameOver)
        {
            return;
        }

        // Team IDs other than 1 or 2 leave both scores unchanged.
        if (teamID == 1)
        {
            leftScore -= 1;
        }

        if (teamID == 2)
        {
            rightScore -= 1;
        }

        RpcOnBombDeliveredAgainstTeam();

        // Example: if left is at 1 and is bombed once, it drops to 0, so the latch is set here and
        // later bombs return early.
        if (leftScore == 0 || rightScore == 0)
        {
            gameOver = true;
            StartCoroutine(_OnBombDeliveredAgainstTeam(teamID));
        }
    }

    [ClientRpc]
    private void RpcOnBombDeliveredAgainstTeam()
    {
    }

    private IEnumerator _OnBombDeliveredAgainstTeam(int teamID)
    {
        yield return new WaitForSeconds(1);

        // Passes the other team's ID, so a bomb against team 1 gives 2.
        int losingTeamID = teamID == 1 ? 2 : 1;
        GamePlayManagement.GetInstance().RpcOnGameOver(losingTeamID);

        yield return new WaitForSeconds(12);

        MultiplayerManagement.GetInstance().GoToNextLevel();
    }

    private void Update()
    {
        UpdateScore();
    }
}
