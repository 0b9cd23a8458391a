/*
 * Drives the second level's story: dialogs, a pause around the goat conversation, a two-step laser
 * tutorial with guiding arrows, and the win sequence. Start hides all three arrow movers, and the
 * tutorial callbacks then switch them in order. Step 1 shows arrows 1a and 1b, step 2 swaps them
 * for arrow 2, and completing the laser path hides arrow 2 and ends the dialog. OnGoatFound pauses
 * gameplay until OnGoatConversationFinished resumes it.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class COIILevel2Management : NetworkBehaviour
{
    public EntityStats vent;

    public Mover laserTutorialArrowStep1a;
    public Mover laserTutorialArrowStep1b;
    public Mover laserTutorialArrowStep2;

    public GameObject drGoat;
    public GameObject spawnParticlesPrefab;

    void Start()
    {
        SceneManagement.GetInstance().ShowCamera(SceneManagement.GetInstance().GetMainCamera());

        DialogManager.GetInstance().PlayFromBeginning("initialConversation");

        laserTutorialArrowStep1a.gameObject.SetActive(false);
        laserTutorialArrowStep1b.gameObject.SetActive(false);
        laserTutorialArrowStep2.gameObject.SetActive(false);
    }
    
    public void OnShowVentHint()
    {
        // The hint plays only while the vent is still assigned and not destroyed, because Unity's
        // null check also treats destroyed objects as null.
        if (vent == null)
        {
            return;
        }

        DialogManager.GetInstance().PlayFromBeginning("hintAboutSecretArea");
    }

    public void OnGoatFound()
    {
        SceneManagement.GetInstance().PauseGamePlay();
        DialogManager.GetInstance().PlayFromBeginning("goatFound");
    }



    public void OnGoatConversationFinished()
    {
        SceneManagement.GetInstance().ResumeGamePlay();
    }

    public void OnShowLaserTutorialStep1()
    {
        DialogManager.GetInstance().PlayFromBeginning("laserTutorialStep1");
        laserTutorialArrowStep1a.gameObject.SetActive(true);
        laserTutorialArrowStep1a.GoToNext();
        laserTutorialArrowStep1b.gameObject.SetActive(true);
        laserTutorialArrowStep1b.GoToNext();
    }

    public void OnShowLaserTutorialStep2()
    {
        DialogManager.GetInstance().PlayFromBeginning("laserTutorialStep2");
        laserTutorialArrowStep1a.gameObject.SetActive(false);
        laserTutorialArrowStep1b.gameObject.SetActive(false);
        laserTutorialArrowStep2.gameObject.SetActive(true);
        laserTutorialArrowStep2.GoToNext();
    }

    public void OnLaserPathCompleted()
    {
        laserTutorialArrowStep2.gameObject.SetActive(false);
        DialogManager.GetInstance().OnEndDialog();
    }

    [Server]
    public void OnWin()
    {
        // The particles and the sound are placed at the goat's position before it is destroyed,
        // because its transform is no longer usable afterwards.
        F3DPool.instance.Spawn(spawnParticlesPrefab.transform, drGoat.transform.position, Quaternion.identity);
        MasterAudio.PlaySound3DAtTransform("Common - Effects", drGoat.transform, 1f, null, 0f, "NPC Spawn");
        Destroy(drGoat);

        StartCoroutine(_OnWin());
    }

    private IEnumerator _OnWin()
    {
        // The win dialog and the game over follow one second after the goat disappears.
        yield return new WaitForSeconds(1f);

        DialogManager.GetInstance().PlayFromBeginning("onWin");

        GamePlayManagement.GetInstance().OnGameOver(1, true);
    }

    [Server]
    public void GamePlayManagement_OnPlayerLostAllLives(HelicopterController heli)
    {
        // Unlike the first level, losing plays no dialog here. Only the local player's helicopter
        // ends the game.
        if (heli == SceneManagement.GetInstance().localPlayer)
        {
            GamePlayManagement.GetInstance().OnGameOver(2, true);
        }
    }
}
