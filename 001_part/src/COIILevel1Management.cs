/*
 * Runs the first level's scripted story using the shared scene, dialog and gameplay singletons.
 * Start shows the spaceship camera and plays the opening conversation. The server-side handlers
 * then react to story and gameplay events by switching cameras, playing dialogs and ending the
 * game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class COIILevel1Management : NetworkBehaviour
{
    void Start()
    {
        SceneManagement.GetInstance().ShowCamera(SpaceShipController.GetInstance().camera);

        DialogManager.GetInstance().PlayFromBeginning("initialConversation");
    }
    
    [Server]
    public void OnInitialConversationFinished()
    {
        SceneManagement.GetInstance().TransitionFromSpaceShipToMainCamera();

        StartCoroutine(_ShowConversationSoon());
    }
    

    private IEnumerator _ShowConversationSoon()
    {       
        yield return new WaitForSeconds(1f);       
    }

    [Server]
    public void OnPowerGeneratorDestroyed()
    {
        DialogManager.GetInstance().PlayFromBeginning("powerGeneratorDestroyed");
    }

    [Server]
    public void OnBaseControlsDestroyed()
    {
        StartCoroutine(_OnBaseControlsDestroyed());

    }

    private IEnumerator _OnBaseControlsDestroyed()
    {
        // Delays the game-over call and the win dialog by 0.75 s after the destroy event is
        // reported.
        yield return new WaitForSeconds(.75f);

        GamePlayManagement.GetInstance().OnGameOver(1, true);

        DialogManager.GetInstance().PlayFromBeginning("onWin");
   }

    [Server]
    public void GamePlayManagement_OnPlayerLostAllLives(HelicopterController heli)
    {
        // Only the local player's helicopter triggers the lose dialog and the game over. A lost
        // helicopter that is not the local player is ignored here.
        if (heli == SceneManagement.GetInstance().localPlayer)
        {
            DialogManager.GetInstance().PlayFromBeginning("onLose");
            GamePlayManagement.GetInstance().OnGameOver(2, true);
        }
    }
}
