/*
 * Starts the fourth level by showing the main camera and playing the opening conversation. It
 * passes the end of the win story on to the finity stone and ends the game when the local player's
 * helicopter loses all its lives.
 */
using UnityEngine;
using UnityEngine.Networking;

public class COIILevel4Management : NetworkBehaviour
{
    public FinityStone finityStone;

    void Start()
    {
        SceneManagement.GetInstance().ShowCamera(SceneManagement.GetInstance().GetMainCamera());

        DialogManager.GetInstance().PlayFromBeginning("initialConversation");
    }

    [Server]
    public void OnInitialConversationFinished()
    {
    }

    [Server]
    public void OnWin()
    {
    }

    public void OnWinStoryFinished()
    {
        finityStone.OnCutSceneConversationFinished();
    }

    [Server]
    public void GamePlayManagement_OnPlayerLostAllLives(HelicopterController heli)
    {
        if (heli == SceneManagement.GetInstance().localPlayer)
        {
            GamePlayManagement.GetInstance().OnGameOver(2, true);
        }
    }
}
