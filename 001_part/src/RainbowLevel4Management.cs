/*
 * Scripts a boss-fight level around a list of warbots. Awake sets the kill counter to the number
 * of warbots and hides the title card, and Start hides the stone. OnTriggeredBattle runs an intro
 * with controls suspended and then starts each warbot. Each OnWarbotKilled lowers the counter, and
 * reaching zero fires OnLastBotKilled and OnWin. One second later, OnWin reveals the stone rig and
 * starts its cutscene, and OnWinStoryFinished passes the end of that cutscene to the stone.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Playables;
using UnityEngine.Events;
using UnityEngine.Timeline;

public class RainbowLevel4Management : NetworkBehaviour
{
    public FinityStone finityStone;
    public GameObject finityStoneRig;
    public UnityEvent OnLastBotKilled;
    
    public TextMeshProUGUI titleCard;
    public GameObject cameraTargetHint;
    public WarbotInfernoController [] warbots;
    
    public float titleCardFadeTime = .25f;
    public float titleCardHoldTime = 3f;
    
    /// <summary>
    /// Set in Awake, so it is ready before any kill is reported; with three warbots, the third kill
    /// triggers the win.
    /// </summary>
    private int warbotsToKill;
    
    public void OnWarbotKilled()
    {
        warbotsToKill -= 1;
        if (warbotsToKill <= 0)
        {
            OnLastBotKilled.Invoke();
            OnWin();
        }
    }
    
    void Awake()
    {
        warbotsToKill = warbots.Length;
        titleCard.alpha = 0;
        titleCard.gameObject.SetActive(false);
    }
    
    void Start()
    {
        SceneManagement.GetInstance().ShowCamera(SpaceShipController.GetInstance().camera);
        DialogManager.GetInstance().PlayFromBeginning("initialConversation");
        finityStone.gameObject.SetActive(false);
    }
    
    public void OnTriggeredBattle()
    {
        StartCoroutine(_OnTriggeredBattle());
    }

    private IEnumerator _OnTriggeredBattle()
    {
        // Controls stay suspended for the whole intro and are resumed only at its end, after the
        // warbots have started.
        SceneManagement.GetInstance().SuspendControls();
        titleCard.gameObject.SetActive(true);
        // The camera frames cameraTargetHint during the title card and returns to the local player
        // afterwards.
        SceneManagement.GetInstance().GetMainCameraSimpleFollow().FollowObject(cameraTargetHint);
        
        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Space Music - Intro");
        MasterAudio.PlaySound("Warbot Voice", 1f, null, 0f, "Wake");

        // Alpha moves by 1/titleCardFadeTime per second, so with 0.25 a full fade takes about a
        // quarter second. MoveTowards lands exactly on 1 and on 0, which lets both loops end.
        while (titleCard.alpha < 1)
        {
            titleCard.alpha = Mathf.MoveTowards(titleCard.alpha, 1, (1 / titleCardFadeTime) * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }
        
        yield return new WaitForSeconds(titleCardHoldTime);
        
        while (titleCard.alpha > 0)
        {
            titleCard.alpha = Mathf.MoveTowards(titleCard.alpha, 0, (1 / titleCardFadeTime) * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }
        
        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Space Music - Loop");
        SceneManagement.GetInstance().GetMainCameraSimpleFollow().FollowObject(SceneManagement.GetInstance().localPlayer.gameObject);
        foreach(WarbotInfernoController w in warbots)
        {
            w.StartPlaying();
        }
        titleCard.gameObject.SetActive(false);
        SceneManagement.GetInstance().ResumeControls();
    }
    
    [Server]
    public void OnInitialConversationFinished()
    {
        SceneManagement.GetInstance().TransitionFromSpaceShipToMainCamera();
    }
    

    public void OnWin()
    {
        StartCoroutine(_DoFinityStoneSoon());
    }

    private IEnumerator _DoFinityStoneSoon()
    {
        yield return new WaitForSeconds(1);
        Vector3 rigPos = finityStoneRig.transform.position;
        // Keeps the rig's x and y and sets only z to 0 before the rig is shown.
        rigPos.z = 0;
        finityStoneRig.transform.position = rigPos;
        finityStoneRig.gameObject.SetActive(true);
        finityStone.DoShowStoneCutscene();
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
            GamePlayManagement.GetInstance().OnGameOver(2);
        }
    }

    [Client]
    void GamePlayManagement_OnWin()
    {
    }
}
