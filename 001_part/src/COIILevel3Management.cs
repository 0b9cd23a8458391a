/*
 * Runs the third level, where destroying the computer starts a countdown that the player must
 * beat. While in escape mode, Update refreshes the HUD timer every frame. On timeout it suspends
 * controls, fades the screen to white and runs the bomb sequence, which ends the game. OnWin
 * leaves escape mode, which stops the countdown, then awards speed stars from the elapsed times
 * and plays the win dialog. OnWinStoryFinished resumes play and ends the game.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class COIILevel3Management : NetworkBehaviour
{
    /// <summary>
    /// Holds Time.time from the moment the computer was destroyed. The countdown and both
    /// escape-star checks measure from this value.
    /// </summary>
    private float timeStarted;
    /// <summary>
    /// True only between OnComputerDestroyed and either a timeout or OnWin. Clearing it stops the
    /// countdown and keeps the bomb sequence from starting.
    /// </summary>
    private bool inEscapeMode;

    public SpriteFader whiteScreen;

    public float timeToEscape = 90f;
    public float speedStarAwardTime = 60f;
    public float escapeSpeedStarAwardTime = 30f;
    public float escapeSuperSpeedStarAwardTime = 30f;

    void Start()
    {
        SceneManagement.GetInstance().ShowCamera(SceneManagement.GetInstance().GetMainCamera());

        DialogManager.GetInstance().PlayFromBeginning("initialConversation");
    }

    private void Update()
    {
        if (inEscapeMode)
        {
            UpdateTime();
           
            if (Time.time - timeStarted > timeToEscape)
            {
                // Clearing the flag first makes the timeout fire once instead of on every later
                // frame.
                inEscapeMode = false;
                SceneManagement.GetInstance().SuspendControls();

                StartCoroutine(_PlayBombSounds());

                whiteScreen.ChangeToOpacity(1.0f);
            }
        }
    }

    private IEnumerator _PlayBombSounds()
    {
        HelicopterController player = SceneManagement.GetInstance().localPlayer;

        int numBombs = 15;

        for (int i = 0; i < numBombs; i++)
        {
            // Each explosion sounds 5 units to the left or right of the player, chosen at random.
            Vector3 randomOffset = new Vector3((Random.Range(0f, 1f) > .5f ? -5 : 5),0,0);

            MasterAudio.PlaySound3DAtVector3AndForget("Common - Explosion - Standard", player.transform.position + randomOffset);

            yield return new WaitForSeconds(.3f);

            // Game over comes after the eleventh explosion and its wait, about 3.3 s in. The
            // blown-up dialog follows one step later, and the remaining explosions keep playing.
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

    private void UpdateTime()
    {
        // The remaining seconds are split into whole minutes and seconds. For example, 85 s left
        // gives 1 and 25, shown as "1:25". Once time runs out, negative seconds are clamped to 0,
        // so the timer reads "0:00".
        float timeToDisplay = timeToEscape - (Time.time - timeStarted);

        int minutes = 0;
        while (timeToDisplay >= 60.0f)
        {
            timeToDisplay -= 60.0f;
            minutes++;
        }

        StandardHeliControlHUDController.GetInstance().timeText.text = string.Empty + minutes + ":" + (timeToDisplay < 0 ? 0 : (int)timeToDisplay).ToString("00");
    }

    [Server]
    public void OnComputerFound()
    {
        DialogManager.GetInstance().PlayFromBeginning("computerFound");
    }

    [Server]
    public void OnComputerDestroyed()
    {
        timeStarted = Time.time;
        inEscapeMode = true;

        StandardHeliControlHUDController.GetInstance().timeText.gameObject.SetActive(true);

        UpdateTime();

        DialogManager.GetInstance().PlayFromBeginning("computerDestroyed");
    }

    [Server]
    public void OnWin()
    {
        inEscapeMode = false;

        // Each star is checked separately, so one win can record several. speedRun measures from
        // the scene start, while the two escape stars measure from the computer's destruction.
        if (Time.time < SceneManagement.GetInstance().sceneStartTime + speedStarAwardTime)
        {
            SceneManagement.GetInstance().RecordStarAchieved("speedRun");
        }

        if ((Time.time < (timeStarted + escapeSpeedStarAwardTime)))
        {
            SceneManagement.GetInstance().RecordStarAchieved("escapeSpeedRun");
        }

        if ((Time.time < (timeStarted + escapeSuperSpeedStarAwardTime)))
        {
            SceneManagement.GetInstance().RecordStarAchieved("escapeSuperSpeedRun");
        }

        StartCoroutine(_OnWin());
    }

    private IEnumerator _OnWin()
    {
        yield return new WaitForSeconds(1f);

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
        if (heli == SceneManagement.GetInstance().localPlayer)
        {
            GamePlayManagement.GetInstance().OnGameOver(2, true);
        }
    }

    [Client]
    private void GamePlayManagement_OnWin()
    {
    }
}
