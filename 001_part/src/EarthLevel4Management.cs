/*
 * Scripts a boss level around a super tank. Start shows the main camera, disables several HUD
 * controls, plays the intro dialog and hides the title card and stone. IntroSuperTank pans the
 * camera to a hint object, fades the title in and out, returns the camera to the player and then
 * starts the tank and the combat clock. Update plays a one-time hint dialog if the tractor beam
 * has not been used within giveHintAfterSeconds of combat starting. OnWin runs the stone cutscene
 * after a one-second delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using DarkTonic.MasterAudio;
using TMPro;

public class EarthLevel4Management : NetworkBehaviour {

    public npc_SuperTank supertank;
    public GameObject cameraTargetHint;
    public TextMeshProUGUI titleCard;
    public FinityStone finityStone;

    /// <summary>
    /// Latched to true the first time the beam is seen engaged and never reset, so the hint is
    /// suppressed permanently.
    /// </summary>
    bool tractorBeamEverEngaged;
    float startOfCombatTime;
    bool inCombat;
    bool hintGiven;
    public float giveHintAfterSeconds = 90;
    public float textFadeTime = 0.25f;

	// Use this for initialization
	void Start () {
        SceneManagement.GetInstance().ShowCamera(SceneManagement.GetInstance().GetMainCamera());
        StandardHeliControlHUDController.GetInstance().EnableRocketButton(false);
        StandardHeliControlHUDController.GetInstance().EnableBombButton(false);
        StandardHeliControlHUDController.GetInstance().EnableShootDirectionControls(false);
        StandardHeliControlHUDController.GetInstance().EnableEntityReleaseButton(false);
        DialogManager.GetInstance().PlayFromBeginning("Scene Scripts/Earth4Script", "initialConversation", false);
        titleCard.gameObject.SetActive(true);
        titleCard.alpha = 0;
        finityStone.gameObject.SetActive(false);
    }
	
	// Update is called once per frame
	void Update () {

        if(!tractorBeamEverEngaged && SceneManagement.GetInstance().localPlayer.IsTractorBeamEngaged())
        {
            tractorBeamEverEngaged = true;
        }

        // Example: combat starting at 10 seconds with the default 90 gives the hint just after 100
        // seconds.
        if(inCombat && !hintGiven && !tractorBeamEverEngaged && Time.time > startOfCombatTime + giveHintAfterSeconds)
        {
            hintGiven = true;
            DialogManager.GetInstance().PlayFromBeginning("Scene Scripts/Earth4Script", "hint", false);
        }
    }

    [Server]
    public void OnWin()
    {
        StartCoroutine(_DoFinityStoneSoon());
        
    }

    IEnumerator _DoFinityStoneSoon()
    {
        yield return new WaitForSeconds(1);
        MasterAudio.TriggerPlaylistClip("PlaylistController - Ambience", "Silence");
        finityStone.DoShowStoneCutscene();
    }

    public void OnWinStoryFinished()
    {
        finityStone.OnCutSceneConversationFinished();
    }

    [Server]
    public void GamePlayManagement_OnPlayerLostAllLives(HelicopterController heli)
    {
        // Only the local player's helicopter running out of lives ends the game.
        if (heli == SceneManagement.GetInstance().localPlayer)
        {
            GamePlayManagement.GetInstance().OnGameOver(2,true);
        }
    }

    public void IntroSuperTank()
    {
        StartCoroutine(_IntroSuperTank());


    }

    IEnumerator _IntroSuperTank()
    {

        // A zero move vector stops the player while the camera shows the tank.
        SceneManagement.GetInstance().localPlayer.Move(Vector3.zero, 0);
        SceneManagement.GetInstance().GetMainCameraSimpleFollow().FollowObject(cameraTargetHint);

        yield return new WaitForSeconds(0.25f);

        float startTime = Time.time;
        while (Time.time < startTime + textFadeTime)
        {
            // Alpha rises linearly; with the 0.25 second default, 0.1 seconds in gives 0.4.
            titleCard.alpha = (Time.time - startTime) / textFadeTime;
            yield return null;
        }
        // Set exactly, since the last loop frame can end just short of full opacity.
        titleCard.alpha = 1;
        yield return new WaitForSeconds(3);

        startTime = Time.time;
        while (Time.time < startTime + textFadeTime)
        {
            titleCard.alpha = 1 - (Time.time - startTime) / textFadeTime;
            yield return null;
        }
        titleCard.alpha = 0;

        yield return new WaitForSeconds(0.25f);

        SceneManagement.GetInstance().GetMainCameraSimpleFollow().FollowObject(SceneManagement.GetInstance().localPlayer.gameObject);

        yield return new WaitForSeconds(0.25f);

        // Set only here, so the hint countdown in Update starts when the tank begins moving.
        startOfCombatTime = Time.time;
        inCombat = true;
        supertank.Play();
        supertank.GetComponent<Mover>().SetIsPlaying(true);
        supertank.GetComponent<Mover>().GoToNext();
    }
}
