/*
 * Scripts the first story level through dialogs and camera changes. Start shows the spaceship
 * camera and plays the initial conversation. When that finishes, the server moves to the main
 * camera and plays the onSpawned dialog one second later. A win plays a power-down sound, waits
 * three seconds, pauses gameplay and plays the onWin dialog, after which OnWinStoryFinished
 * resumes play and calls OnGameOver with 1. If the heli that lost all its lives is the local
 * player, OnGameOver is called with 2.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class RainbowLevel1Management : NetworkBehaviour
{
    void Awake()
    {
    }
    
    void Start()
    {
        SceneManagement.GetInstance().ShowCamera(SpaceShipController.GetInstance().camera);
        DialogManager.GetInstance().PlayFromBeginning("initialConversation");
    }
    
    [Server]
    public void OnInitialConversationFinished()
    {
        SceneManagement.GetInstance().TransitionFromSpaceShipToMainCamera();
        StartCoroutine(_OnInitialConversationFinished());
    }

    IEnumerator _OnInitialConversationFinished()
    {
        yield return new WaitForSeconds(1);
        DialogManager.GetInstance().PlayFromBeginning("onSpawned");
    }
    
    [Server]
    public void OnWin()
    {
        StartCoroutine(_OnWin());
    }

    IEnumerator _OnWin()
    {
        MasterAudio.PlaySound("SFX", 1f, null, 0f, "Power Down");
        yield return new WaitForSeconds(3);
        SceneManagement.GetInstance().PauseGamePlay();
        DialogManager.GetInstance().PlayFromBeginning("onWin");
    }

    // THIS IS THE MAIN STORY PIECE
    [Server]
    public void OnWinStoryFinished()
    {
        SceneManagement.GetInstance().ResumeGamePlay();
        GamePlayManagement.GetInstance().OnGameOver(1);
    }

    [Server]
    public void GamePlayManagement_OnPlayerLostAllLives(HelicopterController heli)
    {
        if (heli == SceneManagement.GetInstance().localPlayer)
        {
            GamePlayManagement.GetInstance().OnGameOver(2);
        }
    }

    [Client]
    void GamePlayManagement_OnWin()
    {
    }
}
