/*
 * Runs a networked boss enemy as a state machine that only the server advances. WakeUp starts a
 * wake sequence: the camera looks at the body, the death clip plays backwards and a title card
 * fades in and out. The enemy then loops between two bounds: it walks, turns at each end, and
 * fires rockets while its head bone sweeps through set angles. ChangeBehaviorMode records when
 * each mode starts and sets up its animation and sounds, and CmdSetAnimationClip and
 * RpcSetAnimationClip carry clip changes to every client. Rocket hits that use up hp start a timed
 * death sequence that ends by invoking OnDeath.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.Events;

public class npc_AlienCrawlerController : NetworkBehaviour
{
    /// <summary>
    /// Modes are entered in the order Off, Awaking1, Awaking2 and PauseAfterAwaking, then loop
    /// through GoToPosition2, RotateAtPosition2, FireAtPosition2, GoToPosition1, RotateAtPosition1
    /// and FireAtPosition1; Off is the default value and Update does nothing in it, while Dying is
    /// entered from OnHealthExhausted.
    /// </summary>
    public enum BehaviorMode
    {
        Off,
        Awaking1,
        Awaking2,
        PauseAfterAwaking,

        GoToPosition1,
        RotateAtPosition1,
        FireAtPosition1,

        GoToPosition2,
        RotateAtPosition2,
        FireAtPosition2,

        Hit,
        Dying,
        Dying2,
    }

    private Vector3 velocity = Vector3.zero;
    public float attackSpeed = 5;
    public float impactPerShot = 20;
    public float damagePerShot = 1;

    public float timeBetweenFiring = 1;

    /// <summary>
    /// World-space velocity fixed in Awake from the facing at that moment; GoToPosition2 moves
    /// along it and GoToPosition1 along its negation.
    /// </summary>
    private Vector3 movingVelocity;

    /// <summary>
    /// Only the x coordinates of the two bounds are read, as the points where walking in each
    /// direction ends.
    /// </summary>
    public Transform leftBound;
    public Transform rightBound;

    private float stopMovingUntilTime;

    public float timeToPauseWhenConfronted;

    public float rotateSpeed = 40;

    private EntityStats entityStats;

    public Transform rocketStartTransform1;
    public GameObject rocketPrefab;

    public ParticleSystem smokeParticles;

    private Animation bodyAnimation;
    private Animator bodyAnimator;

    private string lastAnimationClipName;

    [Command]
    private void CmdSetAnimationClip(string clipName)
    {
        // Compares against the last name passed through here, not against what is actually
        // playing, so clips started with bodyAnimation.Play do not update it; this also drops the
        // "Idle" requests the rotate modes repeat every frame once clamped.
        if (lastAnimationClipName == clipName) return;

        lastAnimationClipName = clipName;
        RpcSetAnimationClip(clipName);
    }

    [ClientRpc]
    private void RpcSetAnimationClip(string clipName)
    {
        // Either component may be absent, since Awake only asserts that one exists; the Animator
        // path cross-fades over 0.05 s to a state of the same name.
        if (!!bodyAnimation) bodyAnimation.CrossFade(clipName);
        if (!!bodyAnimator) bodyAnimator.CrossFade(clipName, 0.05f);
    }

    private GameObject cameraTargetHint;

    private GameObject body;

    public TextMeshProUGUI titleCard;

    public NPCSpawn leftRocketSpawn;
    public Mover leftRocketMover;

    public NPCSpawn rightRocketSpawn;
    public Mover rightRocketMover;

    [ReadOnly]
    public BehaviorMode behaviorMode;

    public GameObject explosionPrefab;

    private bool leftRocketFiredLast = true;

    public MeshRenderer head;

    private bool _isDead;

    public UnityEvent OnDeath;

    public bool isDead()
    {
        return _isDead;
    }

    private void Awake()
    {
        // Transform.Find with a plain name searches direct children only, so Body must be an
        // immediate child.
        body = transform.Find("Body").gameObject;

        // headBone must be assigned before Awake; both angles start from its current local z so
        // that LateUpdate does not snap the head.
        headAngle = targetHeadAngle = headBone.transform.localRotation.eulerAngles.z;

        // Overwrites any inspector value with the transform ExplodeyTools.FindTransform returns
        // for this name.
        rocketStartTransform1 = ExplodeyTools.FindTransform(transform, "Rocket Start Transform 1");
        entityStats = gameObject.GetComponent<EntityStats>();

        // Example: with attackSpeed 5 and the object facing world +x at Awake, movingVelocity is
        // (5,0,0), so each walking frame moves 5 × deltaTime along x.
        movingVelocity = transform.TransformDirection(Vector3.forward * attackSpeed);
        velocity = movingVelocity;

        bodyAnimation = body.GetComponent<Animation>();
        bodyAnimator = body.GetComponent<Animator>();

        Assert.assert(!(bodyAnimation == null && bodyAnimator == null), "Could not get Body animation child");

        cameraTargetHint = body.transform.Find("Camera Target Hint").gameObject;
        Assert.assert(this.cameraTargetHint != null, "this.cameraTargetHint != null");
    }

    /// <summary>
    /// Animation events call a method with this name on the object holding the Animation, which is
    /// Body, passing the string when playback passes time seconds.
    /// </summary>
    private AnimationEvent MakePlaySoundAnimationEvent(float time, string stringParameter)
    {
        AnimationEvent ae = new AnimationEvent();
        ae.functionName = "PlaySound";
        ae.stringParameter = stringParameter;
        ae.time = time;

        return ae;
    }

    private void Start()
    {
        titleCard.alpha = 0;

        entityStats.invulnerable = true;

        // Set initial animation state to the death clip, but paused at the end
        bodyAnimation["death-01"].speed = 0;
        // Start indexes bodyAnimation directly, so Body needs the legacy Animation component with
        // clips named death-01, Walk, turn left and turn right.
        bodyAnimation["death-01"].time = bodyAnimation["death-01"].length;
        bodyAnimation.Play("death-01");

        // Two stomps per Walk cycle, at 0 s and 0.6 s; the turn clips stomp at 0 s and 0.4 s.
        bodyAnimation["Walk"].clip.AddEvent(MakePlaySoundAnimationEvent(0.0f, "Stomp"));
        bodyAnimation["Walk"].clip.AddEvent(MakePlaySoundAnimationEvent(0.6f, "Stomp"));

        bodyAnimation["turn left"].clip.AddEvent(MakePlaySoundAnimationEvent(0.0f, "Stomp"));
        bodyAnimation["turn left"].clip.AddEvent(MakePlaySoundAnimationEvent(0.4f, "Stomp"));

        bodyAnimation["turn right"].clip.AddEvent(MakePlaySoundAnimationEvent(0.0f, "Stomp"));
        bodyAnimation["turn right"].clip.AddEvent(MakePlaySoundAnimationEvent(0.4f, "Stomp"));
    }

    private void _FireRocket()
    {
        // Only the server creates rockets; NetworkServer.Spawn then replicates the instance to
        // clients.
        Assert.assert(isServer, "isServer");

        Vector3 pos = rocketStartTransform1.position;
        // Zeroing z keeps rockets in the z = 0 plane, the same plane Update holds the crawler in.
        pos.z = 0;
        GameObject rocketObject =
            Instantiate(rocketPrefab, pos, rocketStartTransform1.rotation);

        Rocket rocket = rocketObject.GetComponent<Rocket>();
        rocket.init(gameObject, rocketStartTransform1.forward, entityStats.team);
        rocket.ignoreCollisionWith(gameObject, true);

        NetworkServer.Spawn(rocketObject);
    }

    /// <summary>
    /// Every timed transition in Update measures from this value.
    /// </summary>
    private float timeThisBehaviorModeStarted;
    private float lastTimeFired;
    /// <summary>
    /// Starts at 0, so the first CheckForBigRocketFire after walking begins fires at once.
    /// </summary>
    private float lastBigRocketFire;
    public float rateOfBigRocketFire = 2.0f;
    public float bigRocketLauncherPause = 1.5f;

    private void ChangeBehaviorMode(BehaviorMode newBehaviorMode)
    {
        behaviorMode = newBehaviorMode;
        timeThisBehaviorModeStarted = Time.time;

        // Modes without a branch here (Off, Awaking1, PauseAfterAwaking) only get the new start
        // time.
        if (newBehaviorMode == BehaviorMode.Awaking2)
        {
            MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Music/Vfib (loop)");

            MasterAudio.PlaySound("Xenogiger", 1.0f, null, 0.0f, "Wake");
            // Speed -1 starting at time = length plays the death clip backwards, so the crawler
            // rises out of the pose Start froze it in.
            bodyAnimation["death-01"].speed = -1.0f;
            bodyAnimation["death-01"].time = bodyAnimation["death-01"].length;
            
            CmdSetAnimationClip("death-01");
        }
        else if (newBehaviorMode == BehaviorMode.GoToPosition2)
        {
            bodyAnimation["Walk"].speed = 1;
            bodyAnimation["Walk"].time = 0;

            CmdSetAnimationClip("Walk");
        }
        else if (newBehaviorMode == BehaviorMode.RotateAtPosition2)
        {
            CmdSetAnimationClip("turn left");
        }
        else if (newBehaviorMode == BehaviorMode.FireAtPosition2)
        {
            // Walk is frozen at its first frame as a standing pose; this uses Play, not
            // CmdSetAnimationClip.
            bodyAnimation["Walk"].speed = 0;
            bodyAnimation["Walk"].time = 0;
            bodyAnimation.Play("Walk");

            // Resetting lastTimeFired delays the first shot by timeBetweenFiring; with the default
            // 1 s and the 3.5 s phase, shots come at about 1, 2 and 3 s.
            lastTimeFired = Time.time;
            // Starts each firing phase from the angle the head has.
            headAngle = headBone.transform.localRotation.eulerAngles.z;
        }
        else if (newBehaviorMode == BehaviorMode.GoToPosition1)
        {
            bodyAnimation["Walk"].speed = 1;
            bodyAnimation["Walk"].time = 0;

            CmdSetAnimationClip("Walk");
        }
        else if (newBehaviorMode == BehaviorMode.RotateAtPosition1)
        {
            CmdSetAnimationClip("turn right");
        }
        else if (newBehaviorMode == BehaviorMode.FireAtPosition1)
        {
            bodyAnimation["Walk"].speed = 0;
            bodyAnimation["Walk"].time = 0;
            bodyAnimation.Play("Walk");

            lastTimeFired = Time.time;
            headAngle = headBone.transform.localRotation.eulerAngles.z;
        }
        else if (newBehaviorMode == BehaviorMode.Dying)
        {
            MasterAudio.PlaySound("Xenogiger", 1.0f, null, 0.0f, "Die");
            MasterAudio.TriggerPlaylistClip("PlaylistController - Level Music", "Silence");

            // Forward playback from 0 reverses the wake-up, ending in the pose Start used.
            bodyAnimation["death-01"].speed = 1.0f;
            bodyAnimation["death-01"].time = 0.0f;
            CmdSetAnimationClip("death-01");

            smokeParticles.Play();
        }
    }

    public void WakeUp()
    {
        ChangeBehaviorMode(BehaviorMode.Awaking1);
    }

    private void CheckForBigRocketFire()
    {
        // Example: with rateOfBigRocketFire 2, a launch happens every 2 s while walking,
        // alternating sides; leftRocketFiredLast starts true, so the right spawn fires first.
        if (lastBigRocketFire + rateOfBigRocketFire < Time.time)
        {
            lastBigRocketFire = Time.time;

            if (leftRocketFiredLast)
            {
                // The launcher that just fired stops while the other keeps moving, until the
                // coroutine restarts both.
                rightRocketSpawn.ForceSpawnNow();
                rightRocketMover.SetIsPlaying(false);
                leftRocketMover.SetIsPlaying(true);
            }
            else
            {
                leftRocketSpawn.ForceSpawnNow();
                rightRocketMover.SetIsPlaying(true);
                leftRocketMover.SetIsPlaying(false);
            }
            leftRocketFiredLast = !leftRocketFiredLast;

            StartCoroutine(_StartRocketSpawnsMovingAgain());
        }
    }

    private IEnumerator _StartRocketSpawnsMovingAgain()
    {
        // With the default 1.5 s pause and 2 s rate, the firing launcher stands still for 1.5 s of
        // each 2 s cycle.
        yield return new WaitForSeconds(bigRocketLauncherPause);
        // Launchers stopped for the death sequence stay stopped.
        if (behaviorMode == BehaviorMode.Dying) yield break;

        rightRocketMover.SetIsPlaying(true);
        leftRocketMover.SetIsPlaying(true);
    }

    private float headAngle;
    private float targetHeadAngle;
    public GameObject headBone;
    public float headTurnSpeed = 10;

    private void Update()
    {
        // Only the server advances modes; clients see rockets, explosions and clip changes through
        // spawning and RPCs.
        if (!isServer) return;

        // _isDead is only set by RpcOnHealthExhausted.
        if (isDead()) return;

        // The mode blocks are separate ifs in enum order, so switching to a mode whose block comes
        // later runs that block in the same frame: PauseAfterAwaking into GoToPosition2 moves at
        // once, while FireAtPosition1 into GoToPosition2 waits a frame.
        if (
            behaviorMode == BehaviorMode.Awaking1
            )
        {
            if (Time.time > timeThisBehaviorModeStarted + 1.0f)
            {
                ChangeBehaviorMode(BehaviorMode.Awaking2);
            }
            else
            {
                SceneManagement.GetInstance()
                    .GetMainCameraSimpleFollow()
                    .FollowObject(cameraTargetHint);
            }
        }

        if (
            behaviorMode == BehaviorMode.Awaking2
            )
        {
            if (Time.time > timeThisBehaviorModeStarted + .5f)
            {
                ChangeBehaviorMode(BehaviorMode.PauseAfterAwaking);
            }
        }

        if (
            behaviorMode == BehaviorMode.PauseAfterAwaking
            )
        {
            // Timeline from entering this mode: from 0 to 3 s the card shows and fades in, from 3
            // to 4 s it fades out, and at 4 s the camera returns to the local player, the card is
            // hidden and walking toward rightBound begins.
            if (Time.time > timeThisBehaviorModeStarted + 4.0f)
            {
                SceneManagement.GetInstance()
                    .GetMainCameraSimpleFollow()
                    .FollowObject(SceneManagement.GetInstance().localPlayer.gameObject);
            }

            if (Time.time > timeThisBehaviorModeStarted + 4.0f)
            {
                ChangeBehaviorMode(BehaviorMode.GoToPosition2);
                titleCard.gameObject.SetActive(false);
            }

            if (Time.time > timeThisBehaviorModeStarted + 3.0f)
            {
                // Alpha moves by 0.05 per frame, so a full fade takes 20 frames at any frame rate;
                // the one second of fade-out reaches 0 above 20 fps.
                titleCard.alpha = Mathf.Max(titleCard.alpha - 0.05f, 0);
            }
            else if (behaviorMode == BehaviorMode.PauseAfterAwaking)
            {
                titleCard.gameObject.SetActive(true);

                titleCard.alpha = Mathf.Min(titleCard.alpha + 0.05f, 1);
            }
        }

        if (behaviorMode == BehaviorMode.GoToPosition2)
        {
            // z is zeroed after each step to keep the crawler in the z = 0 plane.
            Vector3 movement = movingVelocity * Time.deltaTime + transform.position;
            movement.z = 0;

            transform.position = movement;
            
            CheckForBigRocketFire();

            // Only x is compared, so movingVelocity needs a positive x for this bound to be
            // reached.
            if (transform.position.x > rightBound.position.x)
            {
                ChangeBehaviorMode(BehaviorMode.RotateAtPosition2);
            }
        }

        if (behaviorMode == BehaviorMode.RotateAtPosition2)
        {
            // Turns about its own up axis at rotateSpeed degrees per second; at the default 40 the
            // 2.6 s phase covers about 104°, so whether the 270 clamp is reached depends on the
            // starting yaw and on rotateSpeed.
            transform.RotateAround(transform.position, transform.up, Time.deltaTime * rotateSpeed);
            
            if (transform.rotation.eulerAngles.y > 270)
            {
                // Don't go too far
                Vector3 euler = transform.eulerAngles;
                euler.y = 270;
                transform.eulerAngles = euler;

                CmdSetAnimationClip("Idle");
            }

            if (Time.time > timeThisBehaviorModeStarted + 2.6f)
            {
                ChangeBehaviorMode(BehaviorMode.FireAtPosition2);
            }
        }

        if (behaviorMode == BehaviorMode.FireAtPosition2)
        {
            if (lastTimeFired + timeBetweenFiring < Time.time)
            {
                lastTimeFired = Time.time;

                _FireRocket();
            }

            // Later thresholds are checked first: for the first 1.5 s the head aims at 1.5°, then
            // at 46°, and on leaving it aims at 11°, which LateUpdate keeps easing toward while
            // walking.
            if (Time.time > timeThisBehaviorModeStarted + 3.5f)
            {
                targetHeadAngle = 11;

                ChangeBehaviorMode(BehaviorMode.GoToPosition1);
            }
            else if (Time.time > timeThisBehaviorModeStarted + 1.5f)
            {
                targetHeadAngle = 46;
            }
            else if (Time.time > timeThisBehaviorModeStarted + 0.0f)
            {
                targetHeadAngle = 1.5f;
            }
        }

        if (behaviorMode == BehaviorMode.GoToPosition1)
        {
            // Mirrors GoToPosition2 along -movingVelocity, ending when x drops below leftBound.
            Vector3 movement = -movingVelocity * Time.deltaTime + transform.position;
            movement.z = 0;

            transform.position = movement;

            CheckForBigRocketFire();

            if (transform.position.x < leftBound.position.x)
            {
                ChangeBehaviorMode(BehaviorMode.RotateAtPosition1);
            }
        }

        if (behaviorMode == BehaviorMode.RotateAtPosition1)
        {
            // Negative rotation turns back the other way; the clamp at 90 mirrors the one at 270.
            transform.RotateAround(transform.position, transform.up, -Time.deltaTime * rotateSpeed);
            
            if (transform.rotation.eulerAngles.y < 90)
            {
                // Don't go too far
                Vector3 euler = transform.eulerAngles;
                euler.y = 90;
                transform.eulerAngles = euler;

                CmdSetAnimationClip("Idle");
            }

            if (Time.time > timeThisBehaviorModeStarted + 2.6f)
            {
                ChangeBehaviorMode(BehaviorMode.FireAtPosition1);
            }
        }

        if (behaviorMode == BehaviorMode.FireAtPosition1)
        {
            if (lastTimeFired + timeBetweenFiring < Time.time)
            {
                lastTimeFired = Time.time;

                _FireRocket();
            }

            if (Time.time > timeThisBehaviorModeStarted + 3.5f)
            {
                targetHeadAngle = 11;

                ChangeBehaviorMode(BehaviorMode.GoToPosition2);
            }
            else if (Time.time > timeThisBehaviorModeStarted + 1.5f)
            {
                // Mirrors FireAtPosition2 with a mid-phase target of 42.5°, then heads back toward
                // rightBound.
                targetHeadAngle = 42.5f;
            }
            else if (Time.time > timeThisBehaviorModeStarted + 0.0f)
            {
                targetHeadAngle = 1.5f;
            }
        }
    }

    private void LateUpdate()
    {
        // The head is driven only in the patrol modes; while waking and dying the animation alone
        // poses the bone.
        if (
            behaviorMode == BehaviorMode.FireAtPosition1 ||
            behaviorMode == BehaviorMode.FireAtPosition2 ||
            behaviorMode == BehaviorMode.GoToPosition1 ||
            behaviorMode == BehaviorMode.GoToPosition2 ||
            behaviorMode == BehaviorMode.RotateAtPosition1 ||
            behaviorMode == BehaviorMode.RotateAtPosition2
            )
        {
            Vector3 t = headBone.transform.localEulerAngles;
            // Runs in LateUpdate so the head angle replaces the pose the animation has already
            // written this frame. Set in Update, it would be overwritten.
            t.z = headAngle;
            headBone.transform.localEulerAngles = t;

            // Stepping after applying means the bone shows the previous frame's angle. Example: at
            // headTurnSpeed 10, turning from 1.5° toward 46° gains 20° in the 2 s that target
            // lasts.
            headAngle = Mathf.MoveTowards(headAngle, targetHeadAngle, headTurnSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Reached once, from the hit that brings hp to zero.
    /// </summary>
    private void OnHealthExhausted()
    {
        Assert.assert(isServer, "isServer");

        rightRocketMover.SetIsPlaying(false);
        leftRocketMover.SetIsPlaying(false);
        ChangeBehaviorMode(BehaviorMode.Dying);

        // Both coroutines run on the server; the RPC puts every client into the dead state.
        StartCoroutine(_DestroyMeSoon());

        RpcOnHealthExhausted();
    }

    [ClientRpc]
    private void RpcOnHealthExhausted()
    {
        _isDead = true;

        // Kinematic with no gravity, the body stays where it died, and its MeshCollider stops
        // taking hits.
        GetComponent<Rigidbody>().isKinematic = true;
        GetComponent<Rigidbody>().useGravity = false;
        GetComponent<MeshCollider>().enabled = false;
        Destroy(entityStats);

        GetComponent<MiniMapEntity>().Hide();
    }

    /// <summary>
    /// Timeline after death: 1 s later an explosion spawns at the head and the head mesh is hidden,
    /// and 3 s after that OnDeath is invoked, 4 s in all.
    /// </summary>
    private IEnumerator _DestroyMeSoon()
    {
        yield return new WaitForSeconds(1.0f);

        GameObject explosionParticlesGO = Instantiate(explosionPrefab, head.transform.position, Quaternion.identity);
        NetworkServer.Spawn(explosionParticlesGO);

        head.enabled = false;

        yield return new WaitForSeconds(3.0f);

        OnDeath.Invoke();
    }

    public int hp = 3;

    /// <summary>
    /// Only rockets carrying TractorBeamGrabbable count, each taking one hp; with the default 3,
    /// the third such hit calls OnHealthExhausted, and later hits push hp below zero without
    /// calling it again.
    /// </summary>
    private void NotifyOfDirectRocketHit(Rocket rocket)
    {
        if (rocket.GetComponent<TractorBeamGrabbable>())
        {
            hp--;
            if (hp == 0)
            {
                OnHealthExhausted();
            }
        }
    }
}
