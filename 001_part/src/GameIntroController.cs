/*
 * Plays the scripted story intro as one timed coroutine. Start freezes controls, turns off the HUD
 * weapon and turn buttons, records that the intro was shown, and launches _MainFlow. _MainFlow
 * steps through the scenes with fixed waits. Between them it fades two full-screen faders,
 * switches cameras through SceneManagement, sends movers to waypoint 1, and triggers DialogManager
 * lines and MasterAudio music. The flow ends with ExitMission, and OnSkipTapped makes the same
 * call early.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class GameIntroController : MonoBehaviour {
    public SpriteFader blackScreenHighPri;
    public SpriteFader blackScreenLowPri;
    public GameObject scene1Epicharikaky;
    public Mover epicharikakyCameraMover;
    public Camera epicharikakyCamera;
    public GameObject scene2DrGragAttacks;
    public Mover drGragAttacksCameraMover;
    public Camera drGragAttacksCamera;
    public Mover galaxyCameraMover;
    public Camera galaxyCamera;
    public Button skipButton;
    public Mover engineerIntroCameraMover;
    public Camera engineerIntroCamera;
    public Transform chairTransform;
    public GameObject engineerPosition0;
    public GameObject engineerPosition1;
    public GameObject engineerSparks;
    public GameObject engineerSpeechBubble;
    public Mover watchSchadenfreudeCameraMover;
    public Camera watchSchadenfreudeCamera;
    public Mover schadenfreudeMover;
    public float chairPosition0 = 90f;
    public float chairPosition1 = 215f;

    /// <summary>
    /// Both scene roots are switched on here and Start turns the second off again, so objects under
    /// each are active once before the sequence begins. The skip button stays hidden until the
    /// first fade-in.
    /// </summary>
    private void Awake() {
        this.scene1Epicharikaky.SetActive(true);
        this.scene2DrGragAttacks.SetActive(true);
        this.skipButton.gameObject.SetActive(false);
    }

    private void Start() {
        SceneManagement.GetInstance().SuspendControls();
        SceneManagement.GetInstance().ShowCamera(this.epicharikakyCamera);
        // The flag is set and saved before playback, so a skipped or interrupted intro still
        // counts as shown. The check avoids a second save on a replay.
        if (!GameManagement.GetInstance().savedData.hasShownIntro) {
            GameManagement.GetInstance().savedData.hasShownIntro = true;
            GameManagement.GetInstance().savedData.Save();
        }
        StandardHeliControlHUDController.GetInstance().EnableRocketButton(false);
        StandardHeliControlHUDController.GetInstance().EnableBombButton(false);
        StandardHeliControlHUDController.GetInstance().EnableTurnButton(false);
        StandardHeliControlHUDController.GetInstance().EnableShootDirectionControls(false);
        scene1Epicharikaky.SetActive(true);
        scene2DrGragAttacks.SetActive(false);
        engineerSpeechBubble.SetActive(false);
        StartCoroutine(this._MainFlow());
    }

    /// <summary>
    /// The waits add up to 82.1 seconds across 32 yields before ExitMission runs. WaitForSeconds
    /// uses scaled time, and shifting any wait moves every later cue with it.
    /// </summary>
    private IEnumerator _MainFlow() {
        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Game Intro - Story Intro");
        // The high-priority fader goes opaque as the first clip starts and only clears after the
        // 2-second wait, when the skip button also appears.
        this.blackScreenHighPri.ChangeToOpacity(1);
        yield return new WaitForSeconds(2);
        this.skipButton.gameObject.SetActive(true);
        this.blackScreenHighPri.ChangeToOpacity(0);
        GameManagement.GetInstance().HideLoadingScreen();
        DialogManager.GetInstance().PlayFromBeginning("opener", false);
        yield return new WaitForSeconds(3);
        yield return new WaitForSeconds(.5f);
        DialogManager.GetInstance().PlayFromBeginning("epicharikakyCrawl", false);
        yield return new WaitForSeconds(.5f);
        this.blackScreenLowPri.ChangeToOpacity(0);
        SceneManagement.GetInstance().ShowCamera(this.epicharikakyCamera);
        this.epicharikakyCameraMover.GoToWaypoint(1);
        yield return new WaitForSeconds(6);
        DialogManager.GetInstance().PlayFromBeginning("epicharikakyCrawl2", false);
        // Both fader images become fully transparent white, so the fades that follow work on white
        // instead of black until the drGragIntro2 step sets them back to transparent black.
        this.blackScreenHighPri.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        this.blackScreenLowPri.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        yield return new WaitForSeconds(7);
        this.blackScreenHighPri.ChangeToOpacity(1);
        this.blackScreenLowPri.ChangeToOpacity(1);
        yield return new WaitForSeconds(1);
        this.blackScreenHighPri.ChangeToOpacity(0);
        // The first scene is swapped for the second as the high-priority fader starts clearing,
        // while the low-priority one still covers the screen and clears two seconds later.
        this.scene1Epicharikaky.SetActive(false);
        this.scene2DrGragAttacks.SetActive(true);
        SceneManagement.GetInstance().ShowCamera(this.drGragAttacksCamera);
        DialogManager.GetInstance().PlayFromBeginning("epicharikakyCrawl3", false);
        yield return new WaitForSeconds(2);
        this.blackScreenLowPri.ChangeToOpacity(0);
        this.drGragAttacksCameraMover.GoToWaypoint(1);
        yield return new WaitForSeconds(.5f);
        DialogManager.GetInstance().PlayFromBeginning("drGragIntro", false);
        yield return new WaitForSeconds(6);
        this.blackScreenHighPri.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        this.blackScreenLowPri.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        DialogManager.GetInstance().PlayFromBeginning("drGragIntro2", false);
        yield return new WaitForSeconds(6);
        this.blackScreenHighPri.ChangeToOpacity(1);
        // The music fades to silence over 2 seconds, and the 2.25-second wait lets the fade finish
        // before the stop. Volume then returns to 1 with zero fade time, so the next triggered
        // clip is not muted.
        MasterAudio.FadePlaylistToVolume("PlaylistController - Level Music", 0f, 2);
        yield return new WaitForSeconds(2.25f);
        MasterAudio.StopPlaylist("PlaylistController - Level Music");
        MasterAudio.FadePlaylistToVolume("PlaylistController - Level Music", 1f, 0);
        yield return new WaitForSeconds(.5f);
        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Game Intro - 190_full_medieval-dubstep-trailer_0066");
        yield return new WaitForSeconds(.25f);
        DialogManager.GetInstance().OnEndDialog();
        this.blackScreenLowPri.ChangeToOpacity(0);
        this.blackScreenHighPri.ChangeToOpacity(0);
        this.galaxyCameraMover.GoToWaypoint(1);
        SceneManagement.GetInstance().ShowCamera(this.galaxyCamera);
        yield return new WaitForSeconds(1);
        DialogManager.GetInstance().PlayFromBeginning("galaxyCrawl", false);
        yield return new WaitForSeconds(5.5f);
        DialogManager.GetInstance().PlayFromBeginning("soldierIntro", false);
        yield return new WaitForSeconds(5.5f);
        this.blackScreenHighPri.ChangeToOpacity(1);
        this.blackScreenLowPri.ChangeToOpacity(1);
        yield return new WaitForSeconds(1);
        DialogManager.GetInstance().OnEndDialog();
        this.blackScreenHighPri.ChangeToOpacity(0);
        this.blackScreenLowPri.ChangeToOpacity(0);
        this.ShowEngineerWorking();
        yield return new WaitForSeconds(.5f);
        DialogManager.GetInstance().PlayFromBeginning("engineerIntro", false);
        yield return new WaitForSeconds(4.5f);
        DialogManager.GetInstance().PlayFromBeginning("engineerIntro2", false);
        yield return new WaitForSeconds(4.5f);
        DialogManager.GetInstance().PlayFromBeginning("engineerIntro3", false);
        yield return new WaitForSeconds(2f);
        // Two seconds into engineerIntro3 the scene switches to the second pose and the speech
        // bubble appears. The bubble is hidden again under the next black fade.
        this.ShowEngineerShoes();
        this.engineerSpeechBubble.SetActive(true);
        yield return new WaitForSeconds(4.5f);
        this.blackScreenHighPri.ChangeToOpacity(1);
        this.blackScreenLowPri.ChangeToOpacity(1);
        yield return new WaitForSeconds(1);
        this.engineerSpeechBubble.SetActive(false);
        DialogManager.GetInstance().OnEndDialog();
        this.blackScreenHighPri.ChangeToOpacity(0);
        this.blackScreenLowPri.ChangeToOpacity(0);
        this.watchSchadenfreudeCameraMover.GoToWaypoint(1);
        SceneManagement.GetInstance().ShowCamera(this.watchSchadenfreudeCamera);
        yield return new WaitForSeconds(.5f);
        DialogManager.GetInstance().PlayFromBeginning("final", false);
        yield return new WaitForSeconds(1f);
        this.schadenfreudeMover.GoToWaypoint(1);
        yield return new WaitForSeconds(.25f);
        MasterAudio.PlaySound("Common - UI", 1, null, 0, "Engine Passby", false, false);
        yield return new WaitForSeconds(3.25f);
        DialogManager.GetInstance().PlayFromBeginning("final2", false);
        yield return new WaitForSeconds(3.5f);
        DialogManager.GetInstance().PlayFromBeginning("final3", false);
        yield return new WaitForSeconds(1f);
        // In the closing fade the low-priority fader goes first, then the high one while the music
        // fades over half a second. The 1.1-second wait outlasts that fade before the playlist
        // stops and its volume is restored to 1.
        this.blackScreenLowPri.ChangeToOpacity(1);
        this.blackScreenLowPri.fadeSpeed = 4;
        yield return new WaitForSeconds(4f);
        MasterAudio.FadePlaylistToVolume("PlaylistController - Level Music", 0f, .5f);
        this.blackScreenHighPri.ChangeToOpacity(1);
        this.blackScreenHighPri.fadeSpeed = 1;
        yield return new WaitForSeconds(1.1f);
        MasterAudio.StopPlaylist("PlaylistController - Level Music");
        MasterAudio.FadePlaylistToVolume("PlaylistController - Level Music", 1f, 0);
        SceneManagement.GetInstance().ExitMission(null);

    }

    /// <summary>
    /// Closes any open dialog and leaves through the same ExitMission(null) call as the end of
    /// _MainFlow. The button only shows after the flow's first two seconds.
    /// </summary>
    public void OnSkipTapped() {
        DialogManager.GetInstance().OnEndDialog();
        SceneManagement.GetInstance().ExitMission(null);
    }

    /// <summary>
    /// Switches to the engineer camera and starts its move, and starts every ParticleSystem and
    /// legacy ParticleEmitter under engineerSparks. It also shows pose 0, hides the bubble and
    /// turns the chair to chairPosition0 (90 by default) about local z.
    /// </summary>
    public void ShowEngineerWorking() {
        SceneManagement.GetInstance().ShowCamera(this.engineerIntroCamera);
        this.engineerIntroCameraMover.GoToWaypoint(1);
        foreach (ParticleSystem particleSystem in this.engineerSparks.GetComponentsInChildren<ParticleSystem>()) {
            particleSystem.Play();
        }
        foreach (ParticleEmitter particleEmitter in this.engineerSparks.GetComponentsInChildren<ParticleEmitter>()) {
            particleEmitter.emit = true;
        }
        this.engineerPosition0.SetActive(true);
        this.engineerPosition1.SetActive(false);
        this.engineerSpeechBubble.SetActive(false);
        // localEulerAngles returns a Vector3 copy, so z is edited on a local and written back, and
        // x and y keep their values.
        Vector3 temp;
        temp = this.chairTransform.localEulerAngles;
        temp.z = this.chairPosition0;
        this.chairTransform.localEulerAngles = temp;
    }

    /// <summary>
    /// Undoes ShowEngineerWorking for the particles and poses and turns the chair to chairPosition1
    /// (215 by default). It leaves the camera and bubble to the caller.
    /// </summary>
    public void ShowEngineerShoes() {
        foreach (ParticleSystem particleSystem in this.engineerSparks.GetComponentsInChildren<ParticleSystem>()) {
            particleSystem.Stop();
        }
        foreach (ParticleEmitter particleEmitter in this.engineerSparks.GetComponentsInChildren<ParticleEmitter>()) {
            particleEmitter.emit = false;
        }
        this.engineerPosition0.SetActive(false);
        this.engineerPosition1.SetActive(true);
        Vector3 temp;
        temp = this.chairTransform.localEulerAngles;
        temp.z = this.chairPosition1;
        this.chairTransform.localEulerAngles = temp;
    }
}
