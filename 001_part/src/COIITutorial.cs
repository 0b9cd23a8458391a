/*
 * Runs a scripted tutorial level as a chain of step handlers that are called from outside this
 * class. Each handler enables HUD controls, shows or hides guide arrows (UIMover and Mover) and
 * pulsing highlights (ThrobUI), starts a conversation from the tutorial dialog script and logs a
 * numbered analytics tutorial step. Update works alongside the handlers: it polls input and the
 * local player's carry state to close the turn, drag and blaster prompts, and it runs the engineer
 * pickup and release sub-steps with one-off 15 second hints. The bool and time fields are the
 * state the handlers hand over to Update. The win path plays a cutscene coroutine, and the game
 * ends only when OnWinStoryFinished runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics.Experimental;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using DarkTonic.MasterAudio;

public class COIITutorial : NetworkBehaviour {

    public UIMover bombArrow;

    public UIMover rocketArrow;
    public ThrobUI bombButtonThrob;
    public ThrobUI rocketThrob;

    public UIMover turnAroundArrow;
    public ThrobUI turnAroundThrob;

    public UIMover releaseTractorBeamArrow;
    public ThrobUI releaseTractorBeamThrob;

    public UIMover releaseEngineerArrow;
    public ThrobUI releaseEngineerThrob;

    public Mover engineerArrow;
    
    public Mover engineerStationArrow;
    public Mover engineerStationArrow2;
    public Mover engineerStationArrow3;
    
    public Mover keyHoleArrow;


    public UIMover leftSideDrag;    
    public UIMover rightSideDrag;

    public Camera hamburgerCamera; // main hamburger level camera
    public Mover hamburgerCameraMover;
    
    public Light hamburgerGlowDuringGamePlay;
    public Light hamburgerGlowDuringCutscene;

    public Transform endShipPosition; // where to move heli to so it looks like its flying into the big ship after it wins.

    /// <summary>
    /// Set by ShowSpinButton and cleared by Update on the first Turn press, so that press is acted
    /// on only once.
    /// </summary>
    bool showSpinButton;
    /// <summary>
    /// Raised by InstructToEngageBlasters or by the Turn press in Update; the first right-stick
    /// input afterwards clears it and closes the showBlasters conversation.
    /// </summary>
    bool showBlastersEngaged;
    /// <summary>
    /// True from OnEngineerRoomEntered until Update sees the local player carrying something; it
    /// also gates the pickup hint.
    /// </summary>
    bool waitingForEngineerPickup;
    /// <summary>
    /// Set by OnKeyRoomEnabled; once true, neither engineer hint can play.
    /// </summary>
    bool keyRoomEntered;
    /// <summary>
    /// These two flags make each engineer hint play at most once.
    /// </summary>
    bool hasShownPickupEngineerHint;
    bool hasShownReleaseEngineerHint;
    /// <summary>
    /// Time.time stamps that the 15 second hint checks in Update measure from.
    /// </summary>
    float timeWhenEngineerRoomEntered;
    float timeWhenEngineerPickedUp;
    float timeWhenKeyHoleRoomStarted;
    /// <summary>
    /// True from the pickup until the first frame the local player carries nothing.
    /// </summary>
    bool waitingForEngineerRelease;

    /// <summary>
    /// Hides the on-screen arrows and selects the gameplay glow light; _OnWin later swaps both
    /// lights the other way for the cutscene.
    /// </summary>
    void Awake () {
        bombArrow.gameObject.SetActive (false);
        rocketArrow.gameObject.SetActive (false);
        turnAroundArrow.gameObject.SetActive (false);
        releaseTractorBeamArrow.gameObject.SetActive (false);
        releaseEngineerArrow.gameObject.SetActive (false);

        hamburgerGlowDuringGamePlay.gameObject.SetActive (true);
        hamburgerGlowDuringCutscene.gameObject.SetActive (false);
    }

    /// <summary>
    /// Leaves only the engineer arrow showing among the world arrows, hides both drag hints, logs
    /// the tutorial start and plays the opening conversation by name alone, without the script path
    /// that later steps use.
    /// </summary>
    void Start () {
        SceneManagement.GetInstance ().ShowCamera (SceneManagement.GetInstance ().GetMainCamera ());
        
        engineerArrow.gameObject.SetActive (true);
        engineerStationArrow.gameObject.SetActive (false);
        engineerStationArrow2.gameObject.SetActive (false);
        engineerStationArrow3.gameObject.SetActive (false);

        keyHoleArrow.gameObject.SetActive (false);

        leftSideDrag.gameObject.SetActive (false);        
        rightSideDrag.gameObject.SetActive (false);

        AnalyticsEvent.TutorialStart ();
        
        DialogManager.GetInstance().PlayFromBeginning ("initialConversation");
    }

    /// <summary>
    /// Step 0: shows the left drag hint, which Update hides as soon as the left stick (Horizontal
    /// or Vertical) is used, and starts the flying instructions.
    /// </summary>
    public void OnInitialConversationFinished () {
        AnalyticsEvent.TutorialStep (0);
        leftSideDrag.gameObject.SetActive (true);                
        DialogManager.GetInstance().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "showHowToFly");
    }

    public void OnFlyingFiguredOut () {
    }

    /// <summary>
    /// Step 1: turns on the turn highlight and enables the turn button; Update acts on the first
    /// Turn press while showSpinButton is set.
    /// </summary>
    public void ShowSpinButton () {
        showSpinButton = true;

        turnAroundThrob.TurnOn();
        StandardHeliControlHUDController.GetInstance ().EnableTurnButton (true);
        AnalyticsEvent.TutorialStep (1);
    }

    /// <summary>
    /// Step 2: enables the shoot-direction controls and marks the blaster prompt as pending, so the
    /// next right-stick input closes the showBlasters conversation.
    /// </summary>
    public void InstructToEngageBlasters () {
        showBlastersEngaged = true;

        StandardHeliControlHUDController.GetInstance ().EnableShootDirectionControls (true);
        AnalyticsEvent.TutorialStep (2);
    }

    /// <summary>
    /// Step 3: enables and highlights rockets, and removes any turn arrow and highlight still
    /// showing so the turn prompt does not carry over if Turn was never pressed.
    /// </summary>
    public void OnRocketRoomEntered () {
        StandardHeliControlHUDController.GetInstance ().EnableRocketButton (true);

        rocketThrob.TurnOn();

        turnAroundArrow.gameObject.SetActive (false);
        turnAroundThrob.TurnOff();

        DialogManager.GetInstance().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "showRockets");
        AnalyticsEvent.TutorialStep (3);

    }

    /// <summary>
    /// Step 4: enables bombs and moves the highlight from the rocket button to the bomb button.
    /// </summary>
    public void OnBombRoomEnabled () {
        StandardHeliControlHUDController.GetInstance ().EnableBombButton (true);

        rocketArrow.gameObject.SetActive (false);
        rocketThrob.TurnOff();

        bombButtonThrob.TurnOn();
        DialogManager.GetInstance().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "showBombs");
        AnalyticsEvent.TutorialStep (4);
    }

    /// <summary>
    /// Step 5: clears the bomb guides before the tunnel conversation.
    /// </summary>
    public void OnBombRoomFinished () {
        bombArrow.gameObject.SetActive (false);
        bombButtonThrob.TurnOff();

        AnalyticsEvent.TutorialStep (5);
        DialogManager.GetInstance ().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "proceedDownTunnel");
    }

    /// <summary>
    /// Update clears waitingForEngineerPickup the first time the local player is carrying
    /// something.
    /// </summary>
    public void OnEngineerRoomEntered () {
        DialogManager.GetInstance().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "engineerRoomEntered");
        waitingForEngineerPickup = true;
        // Starts the 15 second window after which Update plays pickupEngineerHint if nothing has
        // been picked up.
        timeWhenEngineerRoomEntered = Time.time;
        AnalyticsEvent.TutorialStep (6);
    }

    /// <summary>
    /// Step 7: sets keyRoomEntered, which stops both engineer hints, and removes the engineer
    /// release and station guides whatever state the pickup reached.
    /// </summary>
    public void OnKeyRoomEnabled () {
        keyRoomEntered = true;

        releaseEngineerArrow.gameObject.SetActive (false);
        releaseEngineerThrob.TurnOff();
        engineerStationArrow.gameObject.SetActive (false);
        engineerStationArrow2.gameObject.SetActive (false);
        engineerStationArrow3.gameObject.SetActive (false);
        DialogManager.GetInstance().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "keyRoomEnabled");
        AnalyticsEvent.TutorialStep (7);
    }

    /// <summary>
    /// Step 8: highlights the release-tractor-beam control now that the key is held.
    /// </summary>
    public void OnKeyPickedUp () {
        DialogManager.GetInstance().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "keyPickedUp");
        releaseTractorBeamThrob.TurnOn();
        AnalyticsEvent.TutorialStep (8);
    }

    /// <summary>
    /// Step 9: removes that highlight once the first lock is open.
    /// </summary>
    public void OnLock1Unlocked () {
        DialogManager.GetInstance().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "keyDroppedOff");
        releaseTractorBeamArrow.gameObject.SetActive (false);
        releaseTractorBeamThrob.TurnOff();
        AnalyticsEvent.TutorialStep (9);
    }


    /// <summary>
    /// Step 10: shows the key hole arrow and advances it to its next waypoint.
    /// </summary>
    public void OnDumbBotKilled () {
        DialogManager.GetInstance().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "dumbBotKilled");

        keyHoleArrow.gameObject.SetActive (true);
        keyHoleArrow.GoToNext ();
        AnalyticsEvent.TutorialStep (10);
    }

    /// <summary>
    /// Logs no analytics step; shows the right drag hint again, which Update hides on the next
    /// right-stick input, and hides the key hole arrow.
    /// </summary>
    public void OnGreenKeyPutInPlace () {
        rightSideDrag.gameObject.SetActive (true);
        keyHoleArrow.gameObject.SetActive (false);

        DialogManager.GetInstance().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "shootTheKey");
    }

    /// <summary>
    /// Step 11: also hides the right drag hint in case no right-stick input has hidden it yet.
    /// </summary>
    public void OnLock2Unlocked () {
        DialogManager.GetInstance().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "lock2Unlocked");
        rightSideDrag.gameObject.SetActive (false);
        AnalyticsEvent.TutorialStep (11);
    }

    public void OnCheckpointEngaged () {
        DialogManager.GetInstance().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "checkpointEngaged");
        AnalyticsEvent.TutorialStep (12);
    }

    public void OnButtonSeen () {
        DialogManager.GetInstance().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "seenButton");
        AnalyticsEvent.TutorialStep (13);
    }

    /// <summary>
    /// Step 14 is logged at once, and the buttonPushed conversation starts one second later through
    /// _OnButtonPushed.
    /// </summary>
    public void OnButtonPushed () {
        StartCoroutine (_OnButtonPushed());
        AnalyticsEvent.TutorialStep (14);
    }

    IEnumerator _OnButtonPushed () {
        yield return new WaitForSeconds (1f);
        
        DialogManager.GetInstance().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "buttonPushed");
    }

    /// <summary>
    /// Logs tutorial completion before the cutscene starts; the game itself ends later, in
    /// OnWinStoryFinished.
    /// </summary>
    public void OnWin () {
        AnalyticsEvent.TutorialComplete ();

        StartCoroutine (_OnWin());
    }
	
    IEnumerator _OnWin () {
        // Controls are suspended first, so player input has no effect while the camera switches
        // and the helicopter is moved.
        SceneManagement.GetInstance ().SuspendControls ();

        // swap out cameras and stuff
        SceneManagement.GetInstance ().ShowCamera (hamburgerCamera);

        hamburgerCameraMover.GoToWaypoint (1);

        hamburgerGlowDuringGamePlay.gameObject.SetActive (false);
        hamburgerGlowDuringCutscene.gameObject.SetActive (true);
        
        // Moves the local player's helicopter to endShipPosition, as that field's comment
        // describes.
        SceneManagement.GetInstance ().localPlayer.transform.position = endShipPosition.position;

        DialogManager.GetInstance().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "win");
        
        // Level music switches to the space track first; one second later the ambience playlist is
        // silenced.
        MasterAudio.TriggerPlaylistClip ("PlaylistController - Level Music", "Music/Space Music");
        yield return new WaitForSeconds (1f);

        MasterAudio.TriggerPlaylistClip("PlaylistController - Ambience", "Silence");
    }

    /// <summary>
    /// Ends the game with code 1, the code the win paths in the other levels also use, and silences
    /// the level music the cutscene started.
    /// </summary>
    public void OnWinStoryFinished () {
        GamePlayManagement.GetInstance().OnGameOver (1, true);
        MasterAudio.TriggerPlaylistClip ("PlaylistController - Level Music", "Silence");
    }
    
    public void Update () {
        // GetButtonDown is true only on the frame Turn is pressed, and clearing showSpinButton
        // makes this block run once per ShowSpinButton call.
        if (showSpinButton && ControlFreak2.CF2Input.GetButtonDown ("Turn")) {
            showSpinButton = false;

            turnAroundArrow.gameObject.SetActive (false);
            turnAroundThrob.TurnOff();
            rightSideDrag.gameObject.SetActive (true);
            showBlastersEngaged = true;
            // The showBlasters conversation started here is the one the right-stick block below
            // closes.
            DialogManager.GetInstance().PlayFromBeginning ("Scene Scripts/COIITutorialScript", "showBlasters");
        }

        // Runs every frame: any left-stick input hides the left drag hint, whether or not it is
        // showing.
        if (ControlFreak2.CF2Input.GetButton ("Horizontal") || ControlFreak2.CF2Input.GetButton ("Vertical")) {
            leftSideDrag.gameObject.SetActive (false);
        }


        // Any right-stick input hides the right drag hint, but the blaster conversation is closed
        // only on the first such input after showBlastersEngaged is set.
        if (ControlFreak2.CF2Input.GetButton ("Horizontal2") || ControlFreak2.CF2Input.GetButton ("Vertical2")) {
            if (showBlastersEngaged) {
                showBlastersEngaged = false;
                DialogManager.GetInstance().CloseConversationIfPresent ("showBlasters");
            }
            rightSideDrag.gameObject.SetActive (false);

        }

        // Pickup is detected by polling, not by an event. It fires at most once, because
        // waitingForEngineerPickup is cleared here.
        if (waitingForEngineerPickup && SceneManagement.GetInstance().localPlayer.IsCarryingEntity()) {
            // Moves from waiting for pickup straight to waiting for release; the release check
            // below stays false this frame because the player is still carrying.
            waitingForEngineerPickup = false;
            waitingForEngineerRelease = true;
            releaseEngineerThrob.TurnOn();

            engineerArrow.gameObject.SetActive (false);
            
            
            
            // All three station arrows are shown and each is advanced to its next waypoint.
            engineerStationArrow.gameObject.SetActive (true);
            engineerStationArrow.GoToNext ();

            engineerStationArrow2.gameObject.SetActive (true);
            engineerStationArrow2.GoToNext ();

            engineerStationArrow3.gameObject.SetActive (true);
            engineerStationArrow3.GoToNext ();
            

            // Starts the 15 second window for releaseEngineerHint.
            timeWhenEngineerPickedUp = Time.time;
        }

        // Example: the room is entered at Time.time 100 and nothing is carried by 115.1, so the
        // pickup hint plays once; entering the key room first stops it.
        if (waitingForEngineerPickup && !keyRoomEntered && !hasShownPickupEngineerHint && Time.time - timeWhenEngineerRoomEntered > 15f) {
            hasShownPickupEngineerHint = true;
            DialogManager.GetInstance ().PlayFromBeginning ("pickupEngineerHint");
        }

        // The same rule applies to release: an engineer picked up at 200 and still carried after
        // 215 triggers the release hint once.
        if (waitingForEngineerRelease && !keyRoomEntered && !hasShownReleaseEngineerHint && Time.time - timeWhenEngineerPickedUp > 15f) {
            hasShownReleaseEngineerHint = true;
            DialogManager.GetInstance ().PlayFromBeginning ("releaseEngineerHint");
        }

        // Carrying nothing again ends the release wait and clears the release guides; the station
        // arrows stay until OnKeyRoomEnabled.
        if (waitingForEngineerRelease && !SceneManagement.GetInstance().localPlayer.IsCarryingEntity()) {
            waitingForEngineerRelease = false;

            releaseEngineerArrow.gameObject.SetActive (false);
            releaseEngineerThrob.TurnOff();
        }
    }

    

    #region network functions

    [Server]
    public void GamePlayManagement_OnPlayerLostAllLives (HelicopterController heli)
    {
      // Besides the attribute, this explicit check logs a warning and returns when no server is
      // active.
      if (!NetworkServer.active) { Debug.LogWarning ("[Server] function 'System.Void COIITutorial::GamePlayManagement_OnPlayerLostAllLives(HelicopterController)' called on client"); return; }
        // Only the local player's loss of all lives ends the game, with code 2 where the wins use
        // 1.
        if (heli == SceneManagement.GetInstance().localPlayer) {
            GamePlayManagement.GetInstance().OnGameOver (2, true);        
        }
    }

    [Client]
    private void GamePlayManagement_OnWin() {
        if (!NetworkClient.active) {
            Debug.LogWarning("[Client] function 'System.Void COIITutorial::GamePlayManagement_OnWin()' called on server");
            return;
        }
    }

    #endregion

    #region network virtuals
    private void UNetVersion () {
    }

    /// <summary>
    /// Returning false reports that nothing was written, so this behaviour sends no synchronised
    /// state, and OnDeserialize reads nothing to match.
    /// </summary>
    public override bool OnSerialize (NetworkWriter writer, bool forceAll) {
        return false;
    }

    public override void OnDeserialize (NetworkReader reader, bool initialState) {
    }
    #endregion
}
