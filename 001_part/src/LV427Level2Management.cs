/*
 * Scripts a level built around a boss encounter. It opens with a conversation on the spaceship
 * camera and includes a telescreen transmission. Finding the special engineer's base runs a timed
 * sequence: braking, a music change, a title card fade and a dialog, after which the engineer
 * loses invulnerability. When the engineer is killed, a dialog plays, then an explosion replaces
 * the engineer and the win dialog follows three seconds later. OnWinStoryFinished ends the game
 * with OnGameOver(1, true), and the local player losing all lives ends it with code 2.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;
using TMPro;
using DarkTonic.MasterAudio;

public class LV427Level2Management : NetworkBehaviour
{
    // -------------------- *************************** -------------------- //

    public NPCSpawn walletSpawn;
    public npc_engineer specialEngineer;
    public TextMeshProUGUI titleCard;
    public SpriteRenderer drGragTelescreenSprite;
    public GameObject explosionPrefab;
    /// <summary>
    /// Seconds each title card fade takes, used both as the loop duration and as the per-frame
    /// alpha step divisor.
    /// </summary>
    public float titleCardFadeTime = 0.3f;

    // -------------------- *************************** -------------------- //

    // Use this for initialization
    void Awake()
    {
        
    }

    void Start()
    {
        SceneManagement.GetInstance().ShowCamera(SpaceShipController.GetInstance().camera);
        DialogManager.GetInstance().PlayFromBeginning("initialConversation");
        // The card starts transparent and inactive, so _FadeUpTitle begins from alpha 0.
        titleCard.alpha = 0;
        titleCard.gameObject.SetActive(false);
    }

    [Server]
    public void OnInitialConversationFinished()
    {
        SceneManagement.GetInstance().TransitionFromSpaceShipToMainCamera();
    }

    public void SwapCameraToSpaceShip()
    {
        SceneManagement.GetInstance().TransitionFromMainCameraToSpaceShip(SpaceShipController.GetInstance().telescreenCamera);
        MasterAudio.TriggerPlaylistClip("PlaylistController - Ambience", "Ambience/Space Ship Hum");
    }

    public void ShowDrGragTransmission()
    {
        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/DestroyerOfWorlds");

        MasterAudio.PlaySound("UI", 1, null, 0f, "Telescreen Show");
        drGragTelescreenSprite.gameObject.SetActive(true);        
    }

    public void EndDrGragTransmission()
    {
        MasterAudio.PlaySound("UI", 1, null, 0f, "Telescreen Show");
        drGragTelescreenSprite.gameObject.SetActive(false);        
    }

    [Server]
    public void OnWin()
    {
        // _OnWin waits 3 seconds before pausing gameplay and playing the win dialog.
        StartCoroutine(_OnWin());
    }

    IEnumerator _OnWin()
    {
        yield return new WaitForSeconds(3);
        SceneManagement.GetInstance().PauseGamePlay();
        DialogManager.GetInstance().PlayFromBeginning("onWin");        
    }

    [Server]
    public void OnFoundSpecialEngineerBase()
    {
        StartCoroutine(_OnFoundSpecialEngineerBase());
    }

    IEnumerator _FadeUpTitle()
    {
        float startTime = Time.time;
        titleCard.gameObject.SetActive(true);
        while (Time.time - startTime < titleCardFadeTime)
        {
            // Alpha grows by deltaTime / titleCardFadeTime per frame, capped at 1. With the
            // default 0.3 and 60 frames per second, that is about 0.056 per frame.
            titleCard.alpha = Mathf.Min(titleCard.alpha + Time.deltaTime / titleCardFadeTime, 1);
            yield return new WaitForEndOfFrame();
        }
        // The loop ends on elapsed time, not alpha, so alpha is set to exactly 1 afterwards.
        titleCard.alpha = 1;
    }

    IEnumerator _FadeDownTitle()
    {
        float startTime = Time.time;
        while (Time.time - startTime < titleCardFadeTime)
        {
            titleCard.alpha = Mathf.Max(titleCard.alpha - Time.deltaTime / titleCardFadeTime, 0);
            yield return new WaitForEndOfFrame();
        }
        titleCard.alpha = 0;
        // Deactivated after fading out, leaving the card as Start set it for another fade-up.
        titleCard.gameObject.SetActive(false);
    }

    IEnumerator _OnFoundSpecialEngineerBase()
    {
        // Controls are suspended and the player brakes before the title sequence, and they stay
        // suspended until ResumeControls below.
        SceneManagement.GetInstance().SuspendControls();
        SceneManagement.GetInstance().localPlayer.CmdBrake();
        yield return new WaitForSeconds(0.5f);

        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Vulcant Level 4 - Phase 0 Loop");

        // The fades run alongside this coroutine. The card holds for 5 seconds from the start of
        // fade-up, and the dialog starts 1 second after fade-down begins, by which time the 0.3
        // second fade has ended.
        StartCoroutine(_FadeUpTitle());
        yield return new WaitForSeconds(5);
        StartCoroutine(_FadeDownTitle());

        yield return new WaitForSeconds(1);

        DialogManager.GetInstance().PlayFromBeginning("onDrGragFound");
        SceneManagement.GetInstance().ResumeControls();
        SceneManagement.GetInstance().GetMainCameraSimpleFollow().FollowObject(SceneManagement.GetInstance().localPlayer.gameObject);
        // The engineer becomes vulnerable only at the end of this sequence.
        specialEngineer.GetComponent<EntityStats>().setInvulnerable(false);
    }


    public void OnDrGragAttack()
    {
        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Vulcant Level 4 - Phase 1 Loop");
    }

    public void OnSpecialEngineerKilled()
    {
        StartCoroutine(_OnSpecialEngineerKilled());
    }

    IEnumerator _OnSpecialEngineerKilled()
    {
        yield return new WaitForSeconds(1);
        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Silence");
        DialogManager.GetInstance().PlayFromBeginning("onDrGragDefeated");
    }

    public void OnDrGragFoundConversationFinished()
    {
        SceneManagement.GetInstance().ResumeGamePlay();
    }

    public void OnSpecialEngineerKilledConversationFinished()
    {
        SceneManagement.GetInstance().ResumeGamePlay();
        
        // The explosion is spawned from the pool at the engineer's position before the engineer is
        // deactivated.
        F3DPool.instance.Spawn(explosionPrefab.transform, specialEngineer.transform.position, Quaternion.identity, null);
        specialEngineer.gameObject.SetActive(false);

        StartCoroutine(_OnSpecialEngineerKilledConversationFinished());
    }

    IEnumerator _OnSpecialEngineerKilledConversationFinished()
    {
        yield return new WaitForSeconds(3);
        DialogManager.GetInstance().PlayFromBeginning("onWin");
    }

    public void OnWalletPickedUp()
    {
        MasterAudio.PlaySound("UI", 1, null, 0f, "Wallet Picked Up");
    }

    [Server]
    public void OnWinStoryFinished()
    {
        SceneManagement.GetInstance().ResumeGamePlay();
        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Silence");
        GamePlayManagement.GetInstance().OnGameOver(1, true);
    }



    [Server]
    public void GamePlayManagement_OnPlayerLostAllLives(HelicopterController heli)
    {
        // Only the local player's helicopter running out of lives ends the game as a loss.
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
