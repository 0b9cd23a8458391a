/*
 * Drives the third story level. Start caches the local player's Shrinkable, shows the spaceship
 * camera and plays the initial conversation. Update polls the Shrinkable every frame and, the
 * first time it reports shrunk, schedules a one-off hint dialog four seconds later. A win plays
 * its dialog after three seconds with gameplay paused; OnWinStoryFinished then resumes play and
 * calls OnGameOver with 1. Losing all lives calls OnGameOver with 2 only when that heli is the
 * local player.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class RainbowLevel3Management : NetworkBehaviour
{
    public ParticleSystem spaceShipSpawnParticles;

    private Shrinkable playerHelicopterShrinkable;
    private bool hasShrunk;

    void Awake()
    {
    }

    void Start()
    {
        // A local player must exist by Start, since Update dereferences this cached component
        // every frame.
        playerHelicopterShrinkable = SceneManagement.GetInstance().localPlayer.GetComponent<Shrinkable>();
        SceneManagement.GetInstance().ShowCamera(SpaceShipController.GetInstance().camera);
        DialogManager.GetInstance().PlayFromBeginning("initialConversation");
    }

    private void Update()
    {
        if (!hasShrunk && playerHelicopterShrinkable.IsShrunk())
        {
            // The latch is set before the coroutine starts, so the hint plays once even though
            // IsShrunk stays true.
            hasShrunk = true;
            StartCoroutine(_PlayShrunkHintSoon());
        }
    }
    
    private IEnumerator _PlayShrunkHintSoon()
    {
        yield return new WaitForSeconds(4);
        DialogManager.GetInstance().PlayFromBeginning("firstTimeShrunk");
    }

    [Server]
    public void OnInitialConversationFinished()
    {
        SceneManagement.GetInstance().TransitionFromSpaceShipToMainCamera();
    }

    [Server]
    public void OnWin()
    {
        StartCoroutine(_OnWin());
    }

    IEnumerator _OnWin()
    {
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
