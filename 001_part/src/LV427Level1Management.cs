/*
 * Scripts one level's story beats. Start hides the engineer reminder, shows the spaceship camera
 * and plays the opening conversation. Later handlers react to scene and dialog events by switching
 * cameras, pausing or resuming gameplay and playing further conversations. OnWin ends the game
 * straight away with OnGameOver(1, true), while the local player losing all lives ends it with
 * OnGameOver(2, true).
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;
using TMPro;
using DarkTonic.MasterAudio;

public class LV427Level1Management : NetworkBehaviour
{
    public trigger_base bringEngineerReminder;

    // Use this for initialization
    void Awake()
    {
        
    }

    void Start()
    {
        // The reminder trigger stays inactive until OnEngineerOpenedDoor enables it.
        bringEngineerReminder.gameObject.SetActive(false);
        SceneManagement.GetInstance().ShowCamera(SpaceShipController.GetInstance().camera);
        DialogManager.GetInstance().PlayFromBeginning("initialConversation");
    }

    [Server]
    public void OnInitialConversationFinished()
    {
        SceneManagement.GetInstance().TransitionFromSpaceShipToMainCamera();
    }

    [Server]
    public void OnFoundFoundry()
    {
        // This pause lasts until OnFoundConversationFinished calls ResumeGamePlay.
        SceneManagement.GetInstance().PauseGamePlay();
        DialogManager.GetInstance().PlayFromBeginning("foundryFound");
    }
    
    [Server]
    public void OnFoundConversationFinished()
    {
        SceneManagement.GetInstance().ResumeGamePlay();
    }

    public void OnEngineerOpenedDoor()
    {
        bringEngineerReminder.gameObject.SetActive(true);
    }

    public void OnEngineerReminderTriggered()
    {
        // The reminder dialog plays only when the local player is not carrying an entity.
        if (!SceneManagement.GetInstance().localPlayer.IsCarryingEntity())
        {
            DialogManager.GetInstance().PlayFromBeginning("dontForgetEngineer");
        }
    }

    [Server]
    public void OnWin()
    {
        OnWinStoryFinished();
    }

    IEnumerator _OnWin()
    {
        yield return new WaitForSeconds(3);
        SceneManagement.GetInstance().PauseGamePlay();
        DialogManager.GetInstance().PlayFromBeginning("onWin");
    }
    
    [Server]
    public void OnWinStoryFinished()
    {
        SceneManagement.GetInstance().ResumeGamePlay();
        GamePlayManagement.GetInstance().OnGameOver(1, true);
    }



    [Server]
    public void GamePlayManagement_OnPlayerLostAllLives(HelicopterController heli)
    {
        // Only the local player's helicopter running out of lives ends the game.
        if (heli == SceneManagement.GetInstance().localPlayer)
        {
            GamePlayManagement.GetInstance().OnGameOver(2, true);
        }
    }

    [Client]
    void GamePlayManagement_OnWin()
    {
    }
}
