/*
 * Runs a scripted multi-phase boss level as a chain of coroutines on one scene-wide singleton.
 * Each public entry point starts a coroutine that moves cameras, toggles objects, spawns enemies
 * and switches music, and most of them end by starting a named dialog through DialogManager; the
 * next step runs only when its own public method is called. BigSkip and _OnWinStoryFinished are
 * exceptions that start the following step themselves, and the growth coroutine runs on through
 * the summons and phase 2. The two phase loops share state with outside callers: inPhase2 stays
 * true until OnSatelliteDishDestroyed counts every dish, and inPhase3 stays true until
 * OnGrowyShrinkyButtonPushed clears it. After phase 3 the win, final-conversation and game-over
 * steps follow.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine.Networking;
using UnityStandardAssets.ImageEffects;
using TMPro;

public class VulcantLevel4Management : NetworkBehaviour
{
    /// <summary>
    /// Set in Awake only while it is still null, so the first instance to wake keeps it and any
    /// later instance leaves it unchanged.
    /// </summary>
    private static VulcantLevel4Management instance;

    public float cameraZoomOutPercentage = 1.548f;

    [Header("Debug")]
    public Button bigSkipButton;
    /// <summary>
    /// When true, skips several waits, shortens Dr Gort's growth to 0.1 s, skips the summon loop
    /// and ends phase 2 at once, so the sequence can be run through quickly.
    /// </summary>
    public bool debugMode;

    [Header("Game object references")]
    public Camera smallEngyCloseupCamera;
    public Camera phase3CloseupCamera;
    public Mover phase3CloseupRig;
    public EZCameraShake.CameraShaker phase3CloseupShaker;
    public Transform phase3CloseupTarget;
    public Mover evilDrGortCloseupCameraTarget;
    public GameObject evilDrGortPlatform;
    public GameObject pigGroupSpawn;
    public GameObject cameraHintDrGragArrivalPoint;
    public Mover targetHintSmallTankTargetLeft;
    public Mover targetHintSmallTankTargetRight;
    public TextMeshProUGUI titleCard;
    public npc_GiantEngineerController evilDrGort;
    public trigger_base beginIntroToEvilDrGortTrigger;
    public Transform playerLocationBeforeDrGortGrows;
    public Transform playerLocationAfterDrGortGrows;
    public GameObject behindCameraWall;
    public GameObject[] baddiePrefabs;
    public GameObject[] sideShields;
    public Mover[] giantFans;
    public Mover giantShrinkerGrower;
    public WindController[] bigFanWindControllers;
    public GameObject floatingBlocksParent;
    
    public NPCSpawn phase3Spawner;
    public GameObject[] phase3SpawnerPrefabs;
    public GameObject spaceStationExterior;
    public GameObject triggerBrickStartDrGragConversation;
    /// <summary>
    /// Kept from the start of phase 3 so the looping fan sound can be stopped when phase 3 ends.
    /// </summary>
    private PlaySoundResult fansBlowingSound;
    public GameObject shrinkyGrowyEffects;
    public GameObject baddieDestroyer;
    public Camera outerSpaceCamera;
    
    public GameObject evilDrGragSwimming;
    public ParticleSystem[] giantGrowParticles;
    public Spawn phase3PlayerPosition;

    /// <summary>
    /// Holds the phase 3 spawn loop open; only OnGrowyShrinkyButtonPushed sets it back to false,
    /// and that method ignores presses while it is already false.
    /// </summary>
    private bool inPhase3 = false;
    /// <summary>
    /// Assigned when the shrink/grow button is pushed and stopped 7 seconds into the phase 3
    /// ending.
    /// </summary>
    private PlaySoundResult lightningSound;

    [Header("Phase 3 parameters")]
    public float bigEvilDrGortScale = 33f;
    public float bigEvilDrGortScalePeriod = 3f;

    // Phase 2
    private bool inPhase2 = false;
    /// <summary>
    /// The HUD shows this count minus numberOfSatelliteDishesDestroyed; phase 2 ends once the
    /// destroyed count reaches it.
    /// </summary>
    public int numberOfSatelliteDishes = 4;
    public int numberOfSatelliteDishesDestroyed = 0;

    public ParticleSystem giantExplosion;
    public GameObject blackWall;
    public SpriteFader screenFaderFront;
    public SpriteFader screenFaderBack;
    public GameObject finalExplosion;
    public Mover shadenfreudeMover;
    public GameObject finityStoneGluten;
    public Camera epicharikakyViewCamera;
    public EZCameraShake.CameraShaker epicharikakyViewShaker;
    public Mover epicharikakyViewMover;
    public GameObject burger;
    public Mover[] finityStones;
    public Light lifeSparkLight;
    public GameObject drGragsSpaceStation;
    public Animator[] lifeSparkEngineers;
    public ParticleSystem lifeSparkParticles;
    public ParticleSystem[] finityStoneParticles;
    public LightFader lifeSparkLightBurst;

    public void BigSkip()
    {
        StartCoroutine(_BigSkip());
    }

    /// <summary>
    /// Jumps past the opening conversations: it sets up what those steps would have left behind
    /// (side shields on, earlier triggers off, pigs spawned) and then goes straight into the growth
    /// step.
    /// </summary>
    System.Collections.IEnumerator _BigSkip()
    {
        DialogManager.GetInstance().OnEndDialog();
        bigSkipButton.gameObject.SetActive(false);
        SceneManagement.GetInstance().SuspendControls();

        // The triggers that would restart the earlier conversations are switched off, so the
        // skipped steps can't begin again behind the skip.
        triggerBrickStartDrGragConversation.gameObject.SetActive(false);
        foreach (GameObject go in sideShields)
        {
            go.SetActive(true);
        }

        beginIntroToEvilDrGortTrigger.gameObject.SetActive(false);
        // Particles are shown locally first; after a short pause, the Cmd call on the local player
        // asks the server to show them for the other players.
        SpaceShipController.GetInstance().ShowSpawnParticles();
        yield return new WaitForSeconds(0.1f);
        SceneManagement.GetInstance().localPlayer.CmdShowSpawnParticles();

        SceneManagement.GetInstance().ShowCamera(smallEngyCloseupCamera);

        yield return new WaitForSeconds(0.1f);

        // Yielding an IEnumerator runs SpawnPigs as a nested coroutine, so this waits until every
        // pig spawn has fired.
        yield return SpawnPigs();
        // Hack: if we're in small size, we can't see Dr Gorf, so let the player know what's going on
        SceneManagement.GetInstance().SuspendControls();
        SceneManagement.GetInstance().ShowCamera(smallEngyCloseupCamera);


        // Goes through the public starter, so the growth runs as its own coroutine while this one
        // ends.
        OnConversationAboutTimeToGetBigFinished();
    }

    public static VulcantLevel4Management GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        // Hidden on wake so the card stays invisible until _OnPlayerApproachedDrGragsShip fades it
        // in.
        titleCard.gameObject.SetActive(false);
    }

    void Start()
    {
        SceneManagement.GetInstance().ShowCamera(SpaceShipController.GetInstance().camera);
        behindCameraWall.SetActive(true);
        DialogManager.GetInstance().PlayFromBeginning("initialConversation", false);

        foreach (GameObject go in sideShields)
        {
            go.SetActive(true);
        }

        // Fog starts at zero; _DarkenFog later ramps it up from here, and the phase 3 ending sets
        // it back to zero.
        RenderSettings.fogDensity = 0f;
        baddieDestroyer.SetActive(false);
        evilDrGragSwimming.gameObject.SetActive(false);

        foreach (ParticleSystem ps in giantGrowParticles)
        {
            ps.gameObject.SetActive(false);
        }

        spaceStationExterior.SetActive(false);

        foreach (Mover m in finityStones)
        {
            m.gameObject.SetActive(false);
        }

        bigSkipButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Under UNet's [Server] attribute, the body runs only on an active server; elsewhere the call
    /// returns without running it.
    /// </summary>
    [Server]
    public void OnInitialConversationFinished()
    {

        bigSkipButton.gameObject.SetActive(false);
        SceneManagement.GetInstance().TransitionFromSpaceShipToMainCamera();
        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Vulcant Level 4 - Phase 0 Loop");
    }

    public void OnPlayerApproachedDrGragsShip()
    {
        StartCoroutine(_OnPlayerApproachedDrGragsShip());
    }

    /// <summary>
    /// Fades the title card in, holds it, then fades it out before starting the next dialog. With
    /// titleCardFadeTime 0.25 the alpha moves 4 units per second, so each fade takes about 0.25 s,
    /// and with a 3 s hold the card is up for roughly 3.5 s.
    /// </summary>
    System.Collections.IEnumerator _OnPlayerApproachedDrGragsShip()
    {
        SceneManagement.GetInstance().SuspendControls();
        titleCard.gameObject.SetActive(true);
        SceneManagement.GetInstance().ShowCamera(smallEngyCloseupCamera);

        // fade in the title card
        while (titleCard.alpha < 1f)
        {
            // MoveTowards clamps at the target, so alpha lands exactly on 1 and the loop ends
            // without overshooting; the fade-out loop ends on 0 the same way.
            titleCard.alpha = Mathf.MoveTowards(titleCard.alpha, 1f, 1f / titleCardFadeTime * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(titleCardHoldTime);

        // fade out the title card
        while (titleCard.alpha > 0f)
        {
            titleCard.alpha = Mathf.MoveTowards(titleCard.alpha, 0f, 1f / titleCardFadeTime * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }

        titleCard.gameObject.SetActive(false);


        DialogManager.GetInstance().PlayFromBeginning("initialConversationWithDrGrag", false);
    }

    public void OnPlayerApproachedDrGragsShipFinished()
    {
        StartCoroutine(_OnPlayerApproachedDrGragsShipFinished());
    }

    /// <summary>
    /// Returns control to the player, then spawns pairs of tanks from two spawners carried on
    /// moving targets, and later kills whatever tanks are left.
    /// </summary>
    System.Collections.IEnumerator _OnPlayerApproachedDrGragsShipFinished()
    {
        SceneManagement.GetInstance().ShowCamera(SceneManagement.GetInstance().GetMainCamera());
        SceneManagement.GetInstance().ResumeControls();

        // Every spawned tank is recorded here so the survivors can be killed after the dialog.
        List<GameObject> miniTanks = new List<GameObject>();
        targetHintSmallTankTargetLeft.GoToWaypoint(1);
        targetHintSmallTankTargetRight.GoToWaypoint(1);
        // Only the left mover's transit is checked, and one pair spawns every
        // smallTankSpawnPeriod. For example, a 3 s trip at 0.6 s per pair gives about five pairs,
        // or ten tanks.
        while (targetHintSmallTankTargetLeft.IsInTransit())
        {
            GameObject miniTank1 = targetHintSmallTankTargetLeft.GetComponent<NPCSpawn>().ForceSpawnNowWithReturn();
            GameObject miniTank2 = targetHintSmallTankTargetRight.GetComponent<NPCSpawn>().ForceSpawnNowWithReturn();
            miniTanks.Add(miniTank1);
            miniTanks.Add(miniTank2);
            yield return new WaitForSeconds(smallTankSpawnPeriod);
        }

        yield return new WaitForSeconds(2f);

        DialogManager.GetInstance().PlayFromBeginning("allTanksAreTiny", false);

        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Vulcant Level 4 - Phase 1 Loop");

        yield return new WaitForSeconds(6f);

        foreach (GameObject miniTankGO in miniTanks)
        {
            // Destroyed Unity objects compare equal to null, so tanks that no longer exist are
            // skipped.
            if (miniTankGO == null)
            {
                // They probably walked too far away
                continue;
            }
            EntityStats es = EntityStats.Get(miniTankGO);
            if (es.isDead())
            {
                continue;
            }
            // Survivors die one every 0.1 s, while tanks that are already dead are skipped with no
            // pause.
            es.CmdInstantKill();
            yield return new WaitForSeconds(0.1f);
        }


        yield return new WaitForSeconds(1f);

        // Controls are locked and the closeup camera is shown before the next conversation plays.
        SceneManagement.GetInstance().SuspendControls();
        SceneManagement.GetInstance().ShowCamera(smallEngyCloseupCamera);

        DialogManager.GetInstance().PlayFromBeginning("engineersAttack", false);
    }

    public void OnConversationAboutEngiesAttackingFinished()
    {
        StartCoroutine(_OnConversationAboutEngiesAttackingFinished());
    }

    /// <summary>
    /// Moves the pig group to the local player before spawning, so every child NPCSpawn spawns
    /// around the player. Spawns fire 0.1 s apart, so n child spawns take about n × 0.1 s.
    /// </summary>
    System.Collections.IEnumerator SpawnPigs()
    {
        HelicopterController hc = SceneManagement.GetInstance().localPlayer;
        pigGroupSpawn.transform.position = hc.transform.position;
        NPCSpawn[] spawns = pigGroupSpawn.GetComponentsInChildren<NPCSpawn>();
        foreach (NPCSpawn pigSpawn in spawns)
        {
            pigSpawn.ForceSpawnNow();
            yield return new WaitForSeconds(0.1f);
        }
    }

    System.Collections.IEnumerator _OnConversationAboutEngiesAttackingFinished()
    {
        SceneManagement.GetInstance().ShowCamera(SceneManagement.GetInstance().GetMainCamera());
        SceneManagement.GetInstance().ResumeControls();

        yield return SpawnPigs();

        // The pauses give the pigs time on screen before the reaction dialog and the next
        // conversation.
        yield return new WaitForSeconds(2.5f);

        DialogManager.GetInstance().PlayFromBeginning("angerOverPigs", false);

        yield return new WaitForSeconds(4f);

        _StartConversationAboutGettingBigAndGetBig();
    }

    /// <summary>
    /// A plain method rather than a coroutine: it only locks controls, switches camera and starts
    /// the dialog.
    /// </summary>
    void _StartConversationAboutGettingBigAndGetBig()
    {
        SceneManagement.GetInstance().SuspendControls();
        SceneManagement.GetInstance().ShowCamera(smallEngyCloseupCamera);

        DialogManager.GetInstance().PlayFromBeginning("timeToBecomeBig", false);
    }

    public void OnConversationAboutTimeToGetBigFinished()
    {
        StartCoroutine(_OnConversationAboutTimeToGetBigFinished());
    }

    /// <summary>
    /// Grows Dr Gort to giant size, runs his summon wave, then runs phase 2 until the satellite
    /// dishes are gone, and finally sends him to waypoint 5.
    /// </summary>
    System.Collections.IEnumerator _OnConversationAboutTimeToGetBigFinished()
    {
        evilDrGort.Grow();
        behindCameraWall.SetActive(true);

        // The player is placed at a fixed spot for the growth scene and moved again once it ends.
        SceneManagement.GetInstance().localPlayer.transform.position = playerLocationBeforeDrGortGrows.position;

        yield return new WaitForSeconds(0.25f);

        MasterAudio.PlaySound("Vulcant 4 SFX", 1f, null, 0f, "Dr Gort Typing");

        if (!debugMode)
        {
            yield return new WaitForSeconds(1.75f);
        }

        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Silence");

        if (debugMode)
        {
            // Writes to the public field, so the shortened period stays in effect for the rest of
            // the run.
            bigEvilDrGortScalePeriod = 0.1f;
        }

        Vector3 bigScale = new Vector3();
        bigScale.x  = bigEvilDrGortScale;
        bigScale.y = bigEvilDrGortScale;
        bigScale.z = bigEvilDrGortScale;

        // Measured once from the starting scale, so a step of distance × deltaTime / period
        // reaches the target in about bigEvilDrGortScalePeriod seconds. For example, from scale 1
        // to 33 the difference is (32,32,32), with a magnitude of about 55.4; over 3 s that is
        // about 18.5 units per second.
        float distance = (bigScale - evilDrGort.transform.localScale).magnitude;

        evilDrGortCloseupCameraTarget.GoToWaypoint(1);

        DepthOfField dof = smallEngyCloseupCamera.GetComponent<DepthOfField>();
        // The starting aperture is scaled the same way, so the depth-of-field aperture reaches 0
        // over the same period as the growth.
        float distanceDOF = dof.aperture;

        smallEngyCloseupCamera.GetComponent<Mover>().GoToWaypoint(1);

        MasterAudio.PlaySoundAndForget("Vulcant 4 SFX", 1f, null, 0f, "Dr Gort Growing");
        MasterAudio.PlaySoundAndForget("Vulcant 4 SFX", 1f, null, 0f, "Dr Gort Laughing");

        do
        {
            evilDrGort.transform.localScale = Vector3.MoveTowards(evilDrGort.transform.localScale, bigScale, distance * Time.deltaTime / bigEvilDrGortScalePeriod);
            dof.aperture = Mathf.MoveTowards(dof.aperture, 0, distanceDOF * Time.deltaTime / bigEvilDrGortScalePeriod);

            // MoveTowards returns the target exactly once the remaining distance is within one
            // step, so this equality is reached and the loop ends.
            if (evilDrGort.transform.localScale == bigScale) {
                break;
            }
            yield return new WaitForEndOfFrame();
        }
        while (true);

        if (!debugMode)
        {
            yield return new WaitForSeconds(4f);
        }

        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Vulcant Level 4 - Phase 1 Loop");

        // Unparented before his Mover takes him to waypoint 1, so his transform no longer follows
        // the former parent.
        evilDrGort.transform.parent = null;

        evilDrGort.GetComponent<Mover>().GoToWaypoint(1);
        // keepGoing is false while he summons, and it is set back to true before each later
        // waypoint move.
        evilDrGort.GetComponent<Mover>().keepGoing = false;

        evilDrGortPlatform.SetActive(false);
        SceneManagement.GetInstance().ResumeControls();

        SceneManagement.GetInstance().ShowCamera(SceneManagement.GetInstance().GetMainCamera());

        SceneManagement.GetInstance().localPlayer.transform.position = playerLocationAfterDrGortGrows.position;
        SceneManagement.GetInstance().localPlayer.CmdSetTargetYRotation(90f);
        behindCameraWall.SetActive(false);
        DialogManager.GetInstance().OnEndDialog();

        evilDrGort.SpawnControlPanelsAppear();

        // The fog darkens in its own coroutine, alongside the rest of this sequence.
        StartCoroutine(_DarkenFog());

        yield return new WaitForSeconds(2f);

        // Summons one random baddie per second until Summon returns false; debug mode skips the
        // loop entirely.
        do
        {
            if (debugMode)
            {
                break;
            }

            // The int overload of Random.Range excludes its maximum, so the index is always within
            // the array.
            GameObject baddiePrefab = baddiePrefabs[UnityEngine.Random.Range(0, baddiePrefabs.Length)];
            bool shouldContinue = evilDrGort.Summon(baddiePrefab);
            if (!shouldContinue)
            {
                break;
            }

            yield return new WaitForSeconds(1f);
        }
        while (true);

        yield return new WaitForSeconds(1f);

        evilDrGort.GetComponent<Mover>().keepGoing = true;
        evilDrGort.GetComponent<Mover>().GoToWaypoint(2);

        yield return new WaitForSeconds(6f);

        // Start the timer
        StandardHeliControlHUDController.GetInstance().timeText.gameObject.SetActive(true);
        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Vulcant Level 4 - Phase 2 Loop");

        // Fills the HUD before the loop starts. For example, with 4 dishes and none destroyed it
        // reads "4 satellites left".
        UpdateNumberOfSatelliteStatus();

        // Start Phase 2
        inPhase2 = true;

        // In debug mode the phase 2 loop below never runs, and the sequence goes straight to Dr
        // Gort's loss.
        if (debugMode)
        {
            inPhase2 = false;
        }

        evilDrGort.SpawnEvilDrGragEnergyBall();

        // The hint plays at most once: on the first pass after 10 seconds in which no dish has yet
        // been destroyed.
        bool hasGivenEnergyBallHint = false;
        float giveHintAfterSeconds = 10f;
        float startTime = Time.time;

        // Each second a baddie is spawned and the HUD count refreshed; the loop ends on the first
        // check after OnSatelliteDishDestroyed clears inPhase2.
        while (inPhase2)
        {
            GameObject baddiePrefab = baddiePrefabs[UnityEngine.Random.Range(0, baddiePrefabs.Length)];
            evilDrGort.SpawnBaddie(baddiePrefab, 15f);

            UpdateNumberOfSatelliteStatus();

            if (!hasGivenEnergyBallHint && Time.time > startTime + giveHintAfterSeconds && numberOfSatelliteDishesDestroyed == 0)
            {
                hasGivenEnergyBallHint = true;
                DialogManager.GetInstance().PlayFromBeginning("hintCommSats", false);
            }

            yield return new WaitForSeconds(1f);
        }

        // Once phase 2 ends, the timer text is hidden and Dr Gort's energy ball and spawned
        // baddies are cleared before he moves on.
        StandardHeliControlHUDController.GetInstance().timeText.gameObject.SetActive(false);
        evilDrGort.Lose();
        evilDrGort.HideEvilDrGragEnergyBall();
        evilDrGort.DestroyAllSpawnedBaddies();

        yield return new WaitForSeconds(1f);

        evilDrGort.GetComponent<Mover>().keepGoing = true;
        evilDrGort.GetComponent<Mover>().GoToWaypoint(5);
    }

    /// <summary>
    /// Adds "s" for any count other than one, so 1 gives "1 satellite left" and 0 gives "0
    /// satellites left".
    /// </summary>
    void UpdateNumberOfSatelliteStatus()
    {
        int number = numberOfSatelliteDishes - numberOfSatelliteDishesDestroyed;
        string plural = number != 1 ? "s" : string.Empty;
        StandardHeliControlHUDController.GetInstance().timeText.text = number + " satellite" + plural + " left";
    }

    public void OnFinishedMovingToPhase3()
    {
        StartCoroutine(_OnFinishedMovingToPhase3());
    }

    /// <summary>
    /// Phase 3 turns on the fans, wind and light floating blocks, then spawns baddies until the
    /// button is pushed. After that it plays the zap and growth ending and calls OnWin.
    /// </summary>
    System.Collections.IEnumerator _OnFinishedMovingToPhase3()
    {
        SceneManagement.GetInstance().SuspendControls();
        behindCameraWall.SetActive(true);
        SceneManagement.GetInstance().ShowCamera(phase3CloseupCamera);

        DialogManager.GetInstance().PlayFromBeginning("useGiantFans", false);

        foreach (Mover fanMover in giantFans)
        {
            fanMover.GoToWaypoint(1);
        }

        giantShrinkerGrower.GoToWaypoint(1);

        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Vulcant Level 4 - Phase 3 Start");

        yield return new WaitForSeconds(2f);

        MasterAudio.PlaySound("Vulcant 4 SFX", 1f, null, 0f, "Engage Fans Start");
        fansBlowingSound = MasterAudio.PlaySound("Vulcant 4 SFX", 1f, null, 0f, "Fans Blowing");

        // trun on the circly fan reflectors
        foreach (Mover fanMover in giantFans)
        {
            ObjectRotaterAroundVector[] torots = fanMover.gameObject.GetComponentsInChildren<ObjectRotaterAroundVector>();
            foreach (ObjectRotaterAroundVector to in torots)
            {
                to.TurnOn();
            }
        }

        // turn on the wind effects
        foreach (WindController wc in bigFanWindControllers)
        {
            wc.Play();
        }

        // turn the floaters Air physic settings
        EntityStats[] floatingBlocks = floatingBlocksParent.transform.GetComponentsInChildren<EntityStats>();

        // Floating blocks become light and drag-free with Z position frozen, so the fan wind can
        // push them within the play plane. They are also made damageable and get a larger push
        // multiplier.
        foreach (EntityStats floatingBlock in floatingBlocks)
        {
            Rigidbody floatingBlockBody = floatingBlock.GetComponent<Rigidbody>();
            floatingBlockBody.mass = 0.1f;
            floatingBlockBody.drag = 0f;
            floatingBlockBody.angularDrag = 0f;
            floatingBlockBody.constraints = RigidbodyConstraints.FreezePositionZ;
            floatingBlockBody.velocity = Vector3.right * 0.01f; // hack to make them orient themselves with the fan right away
            floatingBlock.setInvulnerable(false);
            floatingBlock.GetComponent<PushableWithWeaponary>().rigidBodyMultiplier = 10f;
        }

        yield return new WaitForSeconds(3.5f);

        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Vulcant Level 4 - Phase 3 Loop");
        yield return new WaitForSeconds(0.5f);

        DialogManager.GetInstance().OnEndDialog();
        behindCameraWall.SetActive(false);

        SceneManagement.GetInstance().ResumeControls();
        SceneManagement.GetInstance().ShowCamera(SceneManagement.GetInstance().GetMainCamera());

        inPhase3 = true;

        // Moves every team to checkpoint 1, and the spawner is advanced to its next waypoint
        // before spawning starts.
        SceneManagement.GetInstance().SetAllTeamsToCheckpointNumber(1);
        phase3Spawner.GetComponent<Mover>().GoToNext();

        baddieDestroyer.SetActive(true);

        // A queue keeps spawn order, so when the cap is exceeded the oldest living baddie is the
        // one killed.
        Queue<GameObject> baddies = new Queue<GameObject>();

        SceneManagement.GetInstance().localPlayer.transform.position = phase3PlayerPosition.transform.position;

        while (inPhase3)
        {
            phase3Spawner.prefabToSpawn = phase3SpawnerPrefabs[Random.Range(0, phase3SpawnerPrefabs.Length)];

            GameObject baddie = phase3Spawner.ForceSpawnNowWithReturn();
            baddies.Enqueue(baddie);

            // Spawns every 0.25 to 0.5 seconds, at random.
            yield return new WaitForSeconds(0.25f + Random.Range(0f, 0.25f));

            // Clean up any in the list that are already dead
            Queue<GameObject> newBaddies = new Queue<GameObject>()
;            foreach (GameObject go in baddies)
            {
                // Destroyed baddies are dropped from the rebuilt queue.
                if (go == null)
                {
                    continue;
                }

                EntityStats es = EntityStats.Get(go);
                HelicopterController hc = go.GetComponent<HelicopterController>();
                // A baddie counts as gone if either its EntityStats or its HelicopterController
                // reports it dead.
                if ( es.isDead() || (hc != null && hc.isDead))
                {
                    continue;
                }
                else
                {
                    // Still OK
                    newBaddies.Enqueue(go);
                }
            }
            // The rebuilt queue holds only living baddies, still in their spawn order.
            baddies = newBaddies;

            // One spawn and at most one kill happen per pass, so the living count stays near 15.
            // For example, with 16 alive the oldest is killed, leaving 15.
            if (baddies.Count > 15)
            {
                // Kill the first one
                GameObject go = baddies.Dequeue();
                EntityStats es = EntityStats.Get(go);
                es.CmdInstantKill();
            }
        }

        // Kill all remaining bad guys

        foreach (GameObject go in baddies)
        {
            // Baddies already destroyed are skipped; all others are killed as the phase ends.
            if (go == null)
            {
                continue;
            }

            EntityStats es = EntityStats.Get(go);
            es.CmdInstantKill();
        }

        SceneManagement.GetInstance().SuspendControls();
        behindCameraWall.SetActive(true);


        // Close up on player
        spaceStationExterior.SetActive(true);
        SceneManagement.GetInstance().ShowCamera(phase3CloseupCamera);
        phase3CloseupRig.GoToWaypoint(1);

        // Set player's invincibility status so the railing doesn't fly  him away
        EntityStats playerStats = EntityStats.Get(SceneManagement.GetInstance().localPlayer.gameObject);
        playerStats.setInvulnerable(true);

        SceneManagement.GetInstance().SuspendControls();

        // Turn off the fan
        foreach (Mover fanMover in giantFans)
        {
            ObjectRotaterAroundVector[] torots = fanMover.gameObject.GetComponentsInChildren<ObjectRotaterAroundVector>();
            foreach (ObjectRotaterAroundVector to in torots)
            {
                to.TurnOff();
            }
        }

        // Turn off the wind effects
        foreach (WindController wc in bigFanWindControllers)
        {
            wc.Stop();
        }

        // Turn off the wind sound
        fansBlowingSound.ActingVariation.Stop();

        // The fans, wind and fan sound stop first, and half a second later the zap effects and the
        // camera shake start.
        yield return new WaitForSeconds(0.5f);

        shrinkyGrowyEffects.gameObject.SetActive(true);
        phase3CloseupShaker.StartShake(2f, 5f, 5f);

        DialogManager.GetInstance().PlayFromBeginning("gettingZapped", false);

        yield return new WaitForSeconds(7f);

        // Stops the lightning loop that started when the button was pushed.
        lightningSound.ActingVariation.Stop();

        blackWall.SetActive(false);

        foreach (WindController wc in bigFanWindControllers)
        {
            wc.gameObject.SetActive(false);
        }
        evilDrGort.gameObject.SetActive(false);

        SceneManagement.GetInstance().ShowCamera(outerSpaceCamera);
        // Fog returns to zero for the outer-space view.
        RenderSettings.fogDensity = 0f;
        outerSpaceCamera.GetComponent<Mover>().GoToWaypoint(1);

        giantShrinkerGrower.gameObject.SetActive(false);

        DialogManager.GetInstance().OnEndDialog();

        yield return new WaitForSeconds(0.5f);

        // Shrink-party!
        foreach (ParticleSystem ps in giantGrowParticles)
        {
            ps.gameObject.SetActive(true);
            ps.Play();
        }
        yield return new WaitForSeconds(1.5f);

        float startTime = Time.time;
        evilDrGragSwimming.SetActive(true);
        // The target is 6.73 times the current x scale, applied uniformly on all three axes.
        float finalScale = evilDrGragSwimming.transform.localScale.x * 6.73f;
        Vector3 finalScaleVector = new Vector3(finalScale, finalScale, finalScale);
        float scaleUpDuration = 0.2f;

        MasterAudio.PlaySound("Vulcant 4 SFX", 1f, null, 0f, "Dr Gort Super Scales");

        // Scales up for scaleUpDuration seconds (0.2 s). Because a frame can overshoot the time
        // limit, the final scale may fall short of finalScaleVector.
        while (Time.time - startTime < scaleUpDuration)
        {
            evilDrGragSwimming.transform.localScale = Vector3.MoveTowards(
                evilDrGragSwimming.transform.localScale, finalScaleVector,
                finalScale * Time.deltaTime / scaleUpDuration);
            yield return new WaitForEndOfFrame();

            // The explosion is switched on only in the last 0.05 s of the 0.2 s scale-up.
            if (Time.time - startTime > 0.15f)
            {
                giantExplosion.gameObject.SetActive(true);
            }
        }

        foreach (ParticleSystem ps in giantGrowParticles)
        {
            ps.Stop();
        }

        DialogManager.GetInstance().PlayFromBeginning("grewTooBig", false);

        yield return new WaitForSeconds(8f);

        // Called straight from the coroutine, so the win dialog starts 8 seconds after the
        // "grewTooBig" dialog.
        OnWin();



    }

    public void OnGrowyShrinkyButtonPushed()
    {
        // Presses outside phase 3 are ignored, so the phase 3 ending music and lightning sounds
        // can only start while the phase 3 loop is running.
        if (!inPhase3) { return; }

        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Vulcant Level 4 - Phase 3 End");
        MasterAudio.PlaySound("Vulcant 4 SFX", 1f, null, 0f, "Lightning Enable");

        lightningSound = MasterAudio.PlaySound("Vulcant 4 SFX", 1f, null, 0f, "Lightning Loop");

        // The phase 3 loop sees this on its next check, which comes after its current spawn wait.
        inPhase3 = false;
    }

    public float smallTankSpawnPeriod = 0.6f;

    [Header("Titles")]
    public float titleCardFadeTime = 0.25f;
    public float titleCardHoldTime = 3f;

    /// <summary>
    /// Ends phase 2 once the destroyed count reaches numberOfSatelliteDishes; the count is not
    /// capped.
    /// </summary>
    public void OnSatelliteDishDestroyed()
    {
        numberOfSatelliteDishesDestroyed++;
        if (numberOfSatelliteDishesDestroyed >= numberOfSatelliteDishes)
        {
            inPhase2 = false;
        }
    }

    [Header("Darken fog")]
    public float darkFogSetting = 0.006f;
    public float darkFogTimeToDarken = 5f;
    /// <summary>
    /// Moves fog density by darkFogSetting / darkFogTimeToDarken per second. From 0 with the
    /// defaults that is 0.0012 per second, reaching 0.006 in 5 s; the loop stops once MoveTowards
    /// lands exactly on the target.
    /// </summary>
    System.Collections.IEnumerator _DarkenFog()
    {
        do
        {
            RenderSettings.fogDensity = Mathf.MoveTowards(RenderSettings.fogDensity, darkFogSetting, darkFogSetting * Time.deltaTime / darkFogTimeToDarken);
            if (RenderSettings.fogDensity == darkFogSetting)
            {
                break;
            }
            yield return new WaitForEndOfFrame();
        }
        while (true);
    }


    [Server]
    public void OnWin()
    {
        DialogManager.GetInstance().PlayFromBeginning("onWin", false);
    }

    [Server]
    public void OnWinStoryFinished()
    {
        StartCoroutine(_OnWinStoryFinished());
    }

    /// <summary>
    /// Sets off the final explosion, then 1.5 s later flashes the screen white, and 1 s after that
    /// fades the white back out while black fades in at twice the speed. It then switches music,
    /// swaps the space station for finityStoneGluten and starts the final conversation.
    /// </summary>
    System.Collections.IEnumerator _OnWinStoryFinished()
    {
        finalExplosion.SetActive(true);
        StartCoroutine(_PlayExplosionSounds());
        yield return new WaitForSeconds(1.5f);
        // The colour is set with zero alpha before fading to full opacity, so the flash starts
        // from transparent white.
        screenFaderFront.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        screenFaderFront.ChangeToOpacity(1f);
        screenFaderFront.fadeSpeed = 1f;
        yield return new WaitForSeconds(1f);
        screenFaderBack.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
        screenFaderBack.ChangeToOpacity(1f);
        screenFaderBack.fadeSpeed = 2f;
        screenFaderFront.ChangeToOpacity(0f);
        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Finity Stone - MountainOfGods");
        finityStoneGluten.SetActive(true);
        drGragsSpaceStation.SetActive(false);
        DialogManager.GetInstance().PlayFromBeginning("finalConversation", false);
    }

    System.Collections.IEnumerator _PlayExplosionSounds()
    {
        // Fifteen explosion sounds play 0.2 s apart, about 3 s in all, alongside the fade
        // sequence.
        for (int i = 0; i < 15; i++)
        {
            MasterAudio.PlaySound("End Explosion");
            yield return new WaitForSeconds(0.2f);
        }
    }


    public void OnFinalConversationFinished()
    {
        StartCoroutine(_OnFinalConversationFinished());
    }

    /// <summary>
    /// Plays the closing scene: the finity stones appear and move to waypoint 1, then a particle
    /// and light burst fires, the stones and burger vanish, and the engineers switch to dancing
    /// before the second final conversation.
    /// </summary>
    System.Collections.IEnumerator _OnFinalConversationFinished()
    {
        SceneManagement.GetInstance().ShowCamera(epicharikakyViewCamera);

        foreach (Mover m in finityStones)
        {
            m.gameObject.SetActive(true);
        }

        epicharikakyViewMover.GoToWaypoint(1);

        foreach (Animator e in lifeSparkEngineers)
        {
            string state = "Idle";
            // A random normalized start time keeps the engineers from animating in lockstep.
            e.CrossFade(state, 0f, 0, Random.Range(0f, 1f));
        }

        MasterAudio.TriggerPlaylistClip("PlaylistController - Ambience", "Ambience/ambience_deep_shining");
        MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Space Music - Intro");
        yield return new WaitForSeconds(1.25f);
        MasterAudio.TriggerPlaylistClip("PlaylistController - Game Music", "Music/206_full_robot-march_0199");

        yield return new WaitForSeconds(2.75f);

        foreach (Mover m in finityStones)
        {
            m.GoToWaypoint(1);
        }

        // The EmissionModule acts directly on the particle system, so it is kept to set the rate
        // back to 0 two seconds later.
        ParticleSystem.EmissionModule em = lifeSparkParticles.emission;
        em.rateOverTime = new ParticleSystem.MinMaxCurve(300f);
        // Emit adds 300 particles at once, on top of the raised emission rate.
        lifeSparkParticles.Emit(300);
        epicharikakyViewShaker.ShakeOnce(1f, 5f, 2f, 0.5f);
        lifeSparkLightBurst.fadeSpeed = 2f;
        lifeSparkLightBurst.ChangeToOpacity(1f);


        yield return new WaitForSeconds(0.1f);

        MasterAudio.PlaySound("End Sounds", 1f, null, 0f, "Finity Stone United Sound");
        yield return new WaitForSeconds(2f);

        // Tell particles to stop
        em.rateOverTime = new ParticleSystem.MinMaxCurve(0);
        lifeSparkLightBurst.fadeSpeed = 0.5f;
        lifeSparkLightBurst.ChangeToOpacity(0f);
        lifeSparkLight.GetComponent<LightFader>().ChangeToOpacity(1f);


        yield return new WaitForSeconds(0.05f);

        burger.SetActive(false);

        foreach (Mover m in finityStones)
        {
            m.gameObject.SetActive(false);
        }

        foreach (Animator e in lifeSparkEngineers)
        {
            string state;
            // The int Random.Range(0, 2) returns 0 or 1, so each engineer gets either dance at
            // even odds.
            if (Random.Range(0, 2) == 0)
            {
                state = "dancing-01";
            }
            else
            {
                state = "dancing-02";
            }
            e.CrossFade(state, 0f, 0, Random.Range(0f, 1f));
        }

        yield return new WaitForSeconds(2f);

        DialogManager.GetInstance().PlayFromBeginning("finalConversation2", false);
    }

    public void OnFinalConversationFinished2()
    {
        // The Contains check adds hat 13 only once and saves only when the list actually changes.
        if (!GameManagement.GetInstance().savedData.hatIDsUnlocked.Contains(13))
        {
            GameManagement.GetInstance().savedData.hatIDsUnlocked.AddLast(13);
            GameManagement.GetInstance().savedData.Save();
        }
        // The win path passes 1 to OnGameOver, where the loss handler below passes 2.
        GamePlayManagement.GetInstance().OnGameOver(1, true);
        DialogManager.GetInstance().PlayFromBeginning("gameOver", false);
    }

    [Server]
    public void GamePlayManagement_OnPlayerLostAllLives(HelicopterController heli)
    {
        // Only the local player running out of lives ends the game; other players' helicopters are
        // ignored.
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
