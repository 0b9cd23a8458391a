/*
 * Scripts an escape level. During the opening conversation the local player is invulnerable and
 * pinned to its start position; afterwards it is released with its gravity restored. Pushing the
 * big button starts a timeToEscape-second countdown shown in the HUD. If the countdown runs out,
 * controls are suspended, the screen fades to white and a run of explosion sounds ends the game as
 * a loss. OnWin stops the countdown, and a client-side win within speedStarAwardTime of scene
 * start records a speed-run star.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class LV427Level3Management : NetworkBehaviour
{
    /// <summary>
    /// Read in Start and written back to the player in OnInitialConversationFinished.
    /// </summary>
    private float originalGravity;

    // -------------------- *************************** -------------------- //

    public Camera iceCreamTruckCamera;
    public Camera dinkyPlatypusCamera;
    public SpriteFader whiteScreen;

    // -------------------- *************************** -------------------- //

    private Vector3 beginningPosition;
    private DinkyPlatypusController localPlayerDPC;
    private float timeStarted;
    private bool inEscapeMode = false;

    private Vector2 upAndToTheLeft = new Vector2(-0.7f, 0.7f);
    private Vector2 upAndToTheRight = new Vector2(0.7f, 0.7f);

    public float timeToEscape = 30;
    public float speedStarAwardTime = 20;

    /// <summary>
    /// While true, Update puts the player back at beginningPosition every frame;
    /// OnInitialConversationFinished clears it.
    /// </summary>
    private bool atBeginning = true;

    // Use this for initialization
    void Awake()
    {
        
    }

    void Start()
    {
        EntityStats.Get(SceneManagement.GetInstance().localPlayer.gameObject).setInvulnerable(true);
        SceneManagement.GetInstance().ShowCamera(SpaceShipController.GetInstance().camera);
        DialogManager.GetInstance().PlayFromBeginning("initialConversation");
        localPlayerDPC = SceneManagement.GetInstance().localPlayer.gameObject.GetComponent<DinkyPlatypusController>();
        originalGravity = localPlayerDPC.gravity;
        // stop player from flying away
        beginningPosition = localPlayerDPC.transform.position;
    }

    [Server]
    public void OnInitialConversationFinished()
    {        
        EntityStats.Get(SceneManagement.GetInstance().localPlayer.gameObject).setInvulnerable(false);
        SceneManagement.GetInstance().TransitionFromSpaceShipToMainCamera();
        localPlayerDPC.gravity = originalGravity;
        atBeginning = false;
    }

    public void ShowIceCreamTruckCamera()
    {
        SceneManagement.GetInstance().ShowCamera(iceCreamTruckCamera);
    }

    public void ShowDinkyPlatypusCamera()
    {
        SceneManagement.GetInstance().ShowCamera(dinkyPlatypusCamera);        
    }

    public void OnBigButtonPushed()
    {
        timeStarted = Time.time;
        inEscapeMode = true;
        StandardHeliControlHUDController.GetInstance().timeText.gameObject.SetActive(true);
        UpdateTime();        
        MasterAudio.PlaySound("Voice", 1, null, 0f, "Self Destruct");
    }

    void Update()
    {
        if (atBeginning)
        {
            // Reassigning the position every frame cancels any movement during the opening.
            localPlayerDPC.transform.position = beginningPosition;
        }

        if (inEscapeMode)
        {
            UpdateTime();
            if (Time.time - timeStarted > timeToEscape)
            {
                // Clearing the flag first makes the timeout block run once.
                inEscapeMode = false;
                SceneManagement.GetInstance().SuspendControls();
                StartCoroutine(_PlayBombSounds());                
                whiteScreen.ChangeToOpacity(1.0f);
            }
        }
    }

    IEnumerator _PlayBombSounds()
    {
        HelicopterController player = SceneManagement.GetInstance().localPlayer;
        int numBombs = 15;
        // Fifteen explosions play 0.3 seconds apart, each 5 units left or right of the player by a
        // coin flip. The loss is reported after the eleventh wait (i == 10), about 3.3 seconds in,
        // and "onBlownUp" plays one step later.
        for (int i = 0; i < numBombs; ++i)
        {
            Vector3 randomOffset = new Vector3((Random.Range(0.0f, 1.0f) > 0.5f) ? -5.0f : 5.0f, 0, 0);
            MasterAudio.PlaySound3DAtVector3AndForget("Common - Explosion - Standard", player.transform.position + randomOffset);
            yield return new WaitForSeconds(0.3f);
            if (i == 10)
            {
                GamePlayManagement.GetInstance().OnGameOver(2, true);
            }
            if (i == 11)
            {
                DialogManager.GetInstance().PlayFromBeginning("onBlownUp");
            }
        }
    }

    void UpdateTime()
    {
        // The time remaining, shown as minutes and two-digit seconds, for example 75.4 as "1:15";
        // negative time shows ":00".
        float remaining = timeToEscape - (Time.time - timeStarted);
        int minutes = 0;
        // Minutes are counted by repeated subtraction and seconds are truncated, so with the
        // default 30 seconds, 29.99 remaining shows "0:29".
        while (remaining >= 60)
        {
            remaining -= 60;
            ++minutes;
        }
        StandardHeliControlHUDController.GetInstance().timeText.text = string.Empty + minutes + ":" + ((remaining >= 0) ? ((int)remaining).ToString("00") : 0.ToString("00"));
    }

    [Server]
    public void OnWin()
    {
        // Stopping the countdown keeps the timeout in Update from firing after a win.
        inEscapeMode = false;
        StartCoroutine(_OnWin());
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
        // Controls remain suspended after gameplay resumes, so the player cannot move once the
        // game is over.
        SceneManagement.GetInstance().SuspendControls();
        GamePlayManagement.GetInstance().OnGameOver(1, true);
    }

    [Server]
    public void GamePlayManagement_OnPlayerLostAllLives(HelicopterController heli)
    {
        if (heli == SceneManagement.GetInstance().localPlayer)
        {
            GamePlayManagement.GetInstance().OnGameOver(2, true);
        }
    }

    [Client]
    void GamePlayManagement_OnWin()
    {
        // With the default 20, a win 15 seconds after scene start records the star; one at 25
        // seconds does not.
        if (Time.time < SceneManagement.GetInstance().sceneStartTime + speedStarAwardTime)
        {
            SceneManagement.GetInstance().RecordStarAchieved("speedRun");
        }
    }
}
