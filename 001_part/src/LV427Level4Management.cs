/*
 * Scripts a level whose win leads into a stone cutscene. Awake hides the title card. Start shows
 * spawn particles, the main camera and the opening conversation, hides the stone and doubles the
 * tractor beam grabber's scale. Update plays a hint once if the tractor beam has not been engaged
 * timeBeforeHint seconds after start. OnWin, after one second, places the stone rig at the hint's
 * position and starts the cutscene; OnWinStoryFinished passes the conversation's end on to the
 * stone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using DarkTonic.MasterAudio;
using TMPro;

public class LV427Level4Management : NetworkBehaviour
{
    public FinityStone finityStone;
    public GameObject finityStoneRig;
    public Transform finityStoneTransformHint;
    public TextMeshProUGUI titleCard;
    public float timeBeforeHint = 30;

    private float levelStartTime;
    private bool hintPlayed;
    private bool tractorBeamEverEngaged;

    // Use this for initialization
    void Awake()
    {
        titleCard.alpha = 0;
        titleCard.gameObject.SetActive(false);
    }

    // Use this for initialization
    void Start()
    {        
        SceneManagement.GetInstance().localPlayer.CmdShowSpawnParticles();
        SceneManagement.GetInstance().ShowCamera(SceneManagement.GetInstance().GetMainCamera());
        DialogManager.GetInstance().PlayFromBeginning("initialConversation");
        finityStone.gameObject.SetActive(false);

        levelStartTime = Time.time;

        HelicopterBody body = SceneManagement.GetInstance().localPlayer.helicopterBody;
        Vector3 originalBeamScale = body.tractorBeamGrabber.transform.localScale;
        // Scaling is relative to the value at Start, so a scale of (1,1,1) becomes (2,2,2).
        body.tractorBeamGrabber.transform.localScale = originalBeamScale * 2;
    }

    private void Update()
    {        
        // Once tractorBeamEverEngaged is set it is never cleared, so the hint cannot play after
        // the first engagement; hintPlayed limits it to one play.
        if (!hintPlayed && !tractorBeamEverEngaged && Time.time - levelStartTime > timeBeforeHint)
        {
            hintPlayed = true;
            DialogManager.GetInstance().PlayFromBeginning("hint");
        }

        if (SceneManagement.GetInstance().localPlayer.IsTractorBeamEngaged())
        {
            tractorBeamEverEngaged = true;
        }
    }

    public void OnWin()
    {
        StartCoroutine(_DoFinityStoneSoon());
        
    }

    IEnumerator _DoFinityStoneSoon()
    {
        yield return new WaitForSeconds(1);
        Vector3 rigPos = finityStoneTransformHint.transform.position;
        // Only x and y are taken from the hint; z is forced to 0.
        rigPos.z = 0;
        finityStoneRig.transform.position = rigPos;
        finityStoneRig.SetActive(true);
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
            DialogManager.GetInstance().PlayFromBeginning("onLose");
            GamePlayManagement.GetInstance().OnGameOver(2, true);
        }
    }


}
