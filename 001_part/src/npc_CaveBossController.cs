/*
 * Drives a cave boss as a server-side state machine. Awake caches the Body's wind, mesh animation
 * and camera hint and sets up a non-respawning HelicopterController; Start puts the boss to sleep
 * at startingTransform. WakeMeUp runs the wake sequence, ending in a patrol that flies between
 * position1 and position2 and spins with wind at each. In Update, a LavaRock contact costs a life
 * and the local player's contact pushes, burns and damages them. HeartHealthExhausted starts
 * Dying, which drops the stone rig and fires OnDeathServer. Clip names pass through
 * CmdSetAnimationClip, which drops repeats before broadcasting by ClientRpc.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class npc_CaveBossController : NetworkBehaviour {
	HelicopterController heliController;
    HelicopterNavigator heliNavigator;
    GameObject body; 
    ColliderDetection colliderDetection;
    /// <summary>
    /// The Body's collider; it is a trigger while asleep, while dying and for 0.25 s after striking
    /// the player, and solid otherwise.
    /// </summary>
    Collider collider;
    WindController wind;
    WindController wind2;
    GameObject cameraTargetHint;
    public TextMeshProUGUI titleCard;
    public GameObject explosionPrefab;

    /// <summary>
    /// Modes advance Awaking, Awaking2, PauseAfterAwaking, then the spin and move pairs; Hit
    /// returns to GoToPosition1, and Dying leads to Dying2.
    /// </summary>
    enum BehaviorMode {
        Off,
        Awaking,
        Awaking2,
        PauseAfterAwaking,
        AboutToAttack,
        GoToPosition1,
        PauseAtPosition1,
        SpinAtPosition1,
        GoToPosition2,
        PauseAtPosition2, 
        SpinAtPosition2, 
        Hit, 
        Chase, 
        Dying, 
        Dying2
    }

    public Transform position1;
    public Transform position2;
    public float timeDelayBeforeAttacking = 1.0f;
    public float maximumSpinningSpeed = 10.0f;
    public GameObject heart;
    public ParticleSystem[] trailParticles;
    
    BehaviorMode behaviorMode = BehaviorMode.Off;
    /// <summary>
    /// Time.time at the last ChangeBehaviorMode; every timed branch in Update measures from it.
    /// </summary>
    float timeThisBehaviorModeStarted;
    float currentSpinningSpeed;
    Vector2 attackDirection;
    public float inRangeDistance = 5.0f;
    /// <summary>
    /// Lost one per LavaRock hit; 3 becomes 2 (Hit), then 1 and 0 (both Chase).
    /// </summary>
    int lives = 3;
	/// <summary>
	/// The last clip actually broadcast, used to skip sending the same clip again.
	/// </summary>
	string lastAnimationClipName;
    string currentAnimationClipName;
    Animation bodyAnimation;
    Animator bodyAnimator;
    SimpleFollow mainCameraSimpleFollow;
    HelicopterController player;
    public GameObject wakingUpPosition;
    public FinityStone finityStone;
    public GameObject finityStoneRig;
    public Transform startingTransform;

	void Awake() {
		heliController = gameObject.GetComponent<HelicopterController>();
        heliNavigator = gameObject.GetComponent<HelicopterNavigator>();
        body = transform.Find("Body").gameObject;
        Assert.assert(body != null, "this.body != null");
        wind = body.transform.Find("Wind").GetComponent<WindController>();
        wind2 = body.transform.Find("Wind 2").GetComponent<WindController>();
        cameraTargetHint = body.transform.Find("Camera Target Hint").gameObject;
        colliderDetection = GetComponent<ColliderDetection>();
        bodyAnimation = body.transform.Find("Mesh").GetComponent<Animation>();
        Assert.assert(bodyAnimation != null, "Could not get Body animation child");
        HelicopterBody helicopterBody = GetComponentInChildren<HelicopterBody>();
        int facingRightAngle = helicopterBody.facingRightAngle;
        heliController.init(false, -1, GetComponent<EntityStats>().team, null, -1, -1, facingRightAngle);        
        
        GetComponent<NetworkIdentity>().localPlayerAuthority = false;
        heliController.shouldRespawn = false;
        // Trails stay off until Awaking has run for 1.6 s.
        foreach (ParticleSystem particleSystem in trailParticles) {
            particleSystem.Stop();
        }
    }

    void Start() {
        collider = body.GetComponent<Collider>();
        // A trigger collider has no physical contact, so the sleeping boss does not block anything
        // until Awaking2 makes it solid.
        collider.isTrigger = true;
        finityStoneRig.SetActive(false);

        mainCameraSimpleFollow = SceneManagement.GetInstance().GetMainCameraSimpleFollow();
        Assert.assert(mainCameraSimpleFollow != null, "Couldn't find main camera");
        // The local player is read once here; push directions and camera returns all use it.
        player = SceneManagement.GetInstance().localPlayer;

        ChangeBehaviorMode(BehaviorMode.Off);
        wind.Stop();
        wind2.Stop();
        heart.SetActive(false);
        titleCard.alpha = 0.0f;
        titleCard.gameObject.SetActive(false);
        transform.position = startingTransform.position;
    }

    public void WakeMeUp() {
        ChangeBehaviorMode(BehaviorMode.Awaking);
    }

    [Command]
    void CmdSetAnimationClip(string clipName) {
        currentAnimationClipName = clipName;
        if (lastAnimationClipName == clipName)
            return;
        
        lastAnimationClipName = clipName;

        RpcSetAnimationClip(clipName);
    }

    [ClientRpc]
    void RpcSetAnimationClip(string clipName) {
        if (bodyAnimation) {
            bodyAnimation.CrossFade(clipName);
        }
        if (bodyAnimator) {
            bodyAnimator.CrossFade(clipName, 0.05f);
        }
    }

    /// <summary>
    /// Stores the mode and its start time, then runs that mode's one-off entry actions.
    /// </summary>
    void ChangeBehaviorMode(BehaviorMode newBehaviorMode) {
        behaviorMode = newBehaviorMode;
        timeThisBehaviorModeStarted = Time.time;

        if (behaviorMode == BehaviorMode.Off) {
            CmdSetAnimationClip("Asleep");
            wind.Stop();
            wind2.Stop();
        }
        if (behaviorMode == BehaviorMode.Awaking) {
            CmdSetAnimationClip("Awake");
            wind.Stop();
            wind2.Stop();
            DarkTonic.MasterAudio.MasterAudio.PlaySound("Cave Boss", 1.0f, null, 0.0f, "Wake Up");
        }
        if (behaviorMode == BehaviorMode.Awaking2) {
            DarkTonic.MasterAudio.MasterAudio.StartPlaylist("PlaylistController - Level Music", "Level Music");
        }
        if (behaviorMode == BehaviorMode.PauseAfterAwaking) {
        }
        // Chase shows the heart and at once re-enters as GoToPosition1, so the stored mode and
        // start time end up as GoToPosition1's.
        if (behaviorMode == BehaviorMode.Chase) {
            heart.SetActive(true);
            ChangeBehaviorMode(BehaviorMode.GoToPosition1);
        }
        if (behaviorMode == BehaviorMode.Hit) {
            DarkTonic.MasterAudio.MasterAudio.PlaySound("Cave Boss", 1.0f, null, 0.0f, "Explode");
        }
        if (behaviorMode == BehaviorMode.Dying) {
            // The stone rig goes where the heart is, flattened to z = 0.
            Vector3 rigPosition = heart.transform.position;
            rigPosition.z = 0.0f;
            finityStoneRig.transform.position = rigPosition;

            GameObject explosion = Instantiate(explosionPrefab, heart.transform.position, Quaternion.identity);
            NetworkServer.Spawn(explosion);
            heart.SetActive(false);
            collider.isTrigger = true;
            wind.Stop();
            wind2.Stop();

            RaycastHit hit;
            // If ground lies below, the navigator targets a new GameObject 6 units above the hit
            // point; otherwise its target is left as it was.
            bool foundSomething = Physics.Raycast(transform.position, Vector3.down, out hit, Mathf.Infinity);            
            if (foundSomething) {
                Transform positionTransform = new GameObject().transform;
                positionTransform.position = hit.point + new Vector3(0, 6, 0);                
                heliNavigator.GoToTarget(positionTransform);
            }
            
            DarkTonic.MasterAudio.MasterAudio.PlaySound("Cave Boss", 1.0f, null, 0.0f, "Explode");
            finityStoneRig.SetActive(true);
            // The stone cutscene starts 1 s after death begins.
            StartCoroutine(_DoFinityStoneSoon());
        }
        if (behaviorMode == BehaviorMode.Dying2) {            
        }
    }

    IEnumerator _DoFinityStoneSoon() {
        yield return new WaitForSeconds(1.0f);
        finityStone.DoShowStoneCutscene();
        // Hands the camera back to the player once the cutscene has started.
        mainCameraSimpleFollow.FollowObject(player.gameObject);
        
    }

    IEnumerator _ReenableCollision() {
        yield return new WaitForSeconds(0.25f);
        // Makes the boss solid again after the short pass-through window opened by a player hit.
        collider.isTrigger = false;
    }

    /// <summary>
    /// Scratch 2D direction reused by the move branches; only x and y of the 3D heading are kept.
    /// </summary>
    Vector2 tv2;
    void Update() {
        // Only the server runs the behaviour; clients follow through spawned objects and the
        // animation RPC.
        if (!isServer)
            return;

        if (heliController.isDead)
            return;

        bool sawSomethingInteresting = false;
        IEnumerable<Collider> colliders = colliderDetection.GetVisibleColliders();
        foreach (Collider c in colliders) {
            // Contacts during sleep, waking and dying are skipped, yet still cleared below.
            if (behaviorMode == BehaviorMode.Off || behaviorMode == BehaviorMode.Awaking || behaviorMode == BehaviorMode.Awaking2 || behaviorMode == BehaviorMode.PauseAfterAwaking || 
                behaviorMode == BehaviorMode.Dying || behaviorMode == BehaviorMode.Dying2) {
                continue;
            }

            // Any contact in an active mode counts, even one without EntityStats.
            sawSomethingInteresting = true;
            EntityStats entityStats = EntityStats.Get(c.gameObject);
            if (entityStats == null)
                continue;

            if (entityStats.GetComponent<LavaRock>() != null) {
                CmdSetAnimationClip("Damage_2");
                GameObject explosion = Instantiate(explosionPrefab, c.gameObject.transform.position, Quaternion.identity);
                NetworkServer.Spawn(explosion);
                PushableWithWeaponary pwa = c.gameObject.GetComponent<PushableWithWeaponary>();
                // The push runs from the boss toward the player, with y and z zeroed so it is
                // purely along x; if the player is level with the boss in x, no push is applied.
                Vector3 pushDirection = player.transform.position - transform.position;
                pushDirection.y = 0;
                pushDirection.z = 0;
                if (pwa && pushDirection != Vector3.zero) {
                    pwa.CmdApplyImpact(transform.position, pushDirection.normalized, 0.0f, 100.0f);
                }
                wind.Stop();
                wind2.Stop();
                NetworkServer.Destroy(entityStats.gameObject);
                lives--;
                // With 3 lives, the first rock leaves 2 and gives Hit; the second leaves 1 and the
                // third 0, each giving Chase.
                if (lives > 1) {
                    ChangeBehaviorMode(BehaviorMode.Hit);
                } else {
                    ChangeBehaviorMode(BehaviorMode.Chase);
                }
            } else if (entityStats.gameObject == player.gameObject) {
                // Turns the body into a trigger so the player can pass through, and restores it
                // 0.25 s later.
                collider.isTrigger = true;
                StartCoroutine(_ReenableCollision());

                PushableWithWeaponary pwa = player.GetComponent<PushableWithWeaponary>();
                Vector3 pushDirection = player.transform.position - transform.position;
                pushDirection.y = 0;
                pushDirection.z = 0;                
                if (pwa && pushDirection != Vector3.zero) {
                    pwa.CmdApplyImpact(transform.position, pushDirection.normalized, 0.0f, 100.0f);
                }
                entityStats.CmdSetOnFire(2.0f);
                // Applies 50 damage credited to the boss, after setting the player on fire.
                entityStats.CmdApplyDamage(this.gameObject, default(Vector3), 50);
                DarkTonic.MasterAudio.MasterAudio.PlaySound("Cave Boss", 1.0f, null, 0.0f, "Helicopter Hit");
                wind.Stop();
                wind2.Stop();
            }
        }
        // Clearing here means each frame only sees contacts gathered since the last one.
        colliderDetection.ClearColliders();

        if (behaviorMode == BehaviorMode.Off) {
        }
        
        // Trails start after 1.6 s; Play is called again every frame until 3.3 s, when the boss
        // flies to wakingUpPosition.
        if (behaviorMode == BehaviorMode.Awaking) {
            if (Time.time > timeThisBehaviorModeStarted + 1.6f) {
                foreach (ParticleSystem particleSystem in trailParticles) {
                    particleSystem.Play();
                }
            }
            if (Time.time > timeThisBehaviorModeStarted + 3.3f) {
                heliNavigator.GoToTarget(wakingUpPosition.transform);
                ChangeBehaviorMode(BehaviorMode.Awaking2);
            }
        }
        // After 0.2 s the boss idles, the camera moves to the boss's hint, the body turns solid
        // and the title card appears.
        if (behaviorMode == BehaviorMode.Awaking2 && Time.time > timeThisBehaviorModeStarted + 0.2f) {
            CmdSetAnimationClip("Idle_1");
            mainCameraSimpleFollow.FollowObject(cameraTargetHint);
            collider.isTrigger = false;
            titleCard.gameObject.SetActive(true);
            ChangeBehaviorMode(BehaviorMode.PauseAfterAwaking);
        }
        // The card fades in by 0.05 each frame (20 frames to full) until 4 s, then the camera
        // returns to the player and the card fades out; at 5 s it is hidden and the first spin
        // begins.
        if (behaviorMode == BehaviorMode.PauseAfterAwaking) {
            if (Time.time > timeThisBehaviorModeStarted + 4.0f) {
                mainCameraSimpleFollow.FollowObject(player.gameObject);
            }
            if (Time.time > timeThisBehaviorModeStarted + 5.0f) {
                titleCard.gameObject.SetActive(false);
                ChangeBehaviorMode(BehaviorMode.SpinAtPosition1);
            }
            if (Time.time > timeThisBehaviorModeStarted + 4.0f) {
                titleCard.alpha = Mathf.Max(titleCard.alpha - 0.05f, 0.0f);
            } else {
                titleCard.alpha = Mathf.Min(titleCard.alpha + 0.05f, 1.0f);
            }
        }
        // Flies along the normalised x/y heading until within inRangeDistance (5 gives a squared
        // limit of 25), then stops, faces position1 and spins.
        if (behaviorMode == BehaviorMode.GoToPosition2) {
            Vector3 heading = (position2.position - transform.position);
            Vector3 dir = heading.normalized;
            tv2.x = dir.x;
            tv2.y = dir.y;
            
            if (heading.sqrMagnitude < inRangeDistance * inRangeDistance) {
                Debug.Log("Turning to face " + position1.position);
                heliController.TurnToFace(position1);
                heliController.Move(Vector2.zero);
                ChangeBehaviorMode(BehaviorMode.SpinAtPosition2);
            } else {
                heliController.Move(tv2);
            }
        }
        // The latest threshold is tested first so only one phase applies: start at 0.5 s, middle
        // with wind from 1.5 s, end without wind from 4.5 s, and moving on at 5 s.
        if (behaviorMode == BehaviorMode.SpinAtPosition2) {
            if (Time.time > timeThisBehaviorModeStarted + 5.0f) {
                ChangeBehaviorMode(BehaviorMode.GoToPosition1);
            } else if (Time.time > timeThisBehaviorModeStarted + 4.5f) {
                CmdSetAnimationClip("Attack_4_end");
                wind.Stop();
                wind2.Stop();
            } else if (Time.time > timeThisBehaviorModeStarted + 1.5f) {
                CmdSetAnimationClip("Attack_4_middle");
                wind.Play();
                wind2.Play();
            } else if (Time.time > timeThisBehaviorModeStarted + 0.5f) {
                CmdSetAnimationClip("Attack_4_start");
            }
        }
        // The same pattern in reverse: arriving at position1 faces position2 and begins the first
        // spin.
        if (behaviorMode == BehaviorMode.GoToPosition1) {
            Vector3 heading = (position1.position - transform.position);
            Vector3 dir = heading.normalized;
            tv2.x = dir.x;
            tv2.y = dir.y;

            if (heading.sqrMagnitude < inRangeDistance * inRangeDistance) {
                heliController.TurnToFace(position2);
                heliController.Move(Vector2.zero);
                ChangeBehaviorMode(BehaviorMode.SpinAtPosition1);
            } else {
                heliController.Move(tv2);
            }
        }
        if (behaviorMode == BehaviorMode.SpinAtPosition1) {
            if (Time.time > timeThisBehaviorModeStarted + 5.0f) {
                ChangeBehaviorMode(BehaviorMode.GoToPosition2);
            } else if (Time.time > timeThisBehaviorModeStarted + 4.5f) {
                CmdSetAnimationClip("Attack_4_end");
                wind.Stop();
                wind2.Stop();
            } else if (Time.time > timeThisBehaviorModeStarted + 1.5f) {
                CmdSetAnimationClip("Attack_4_middle");
                wind.Play();
                wind2.Play();
            } else if (Time.time > timeThisBehaviorModeStarted + 0.5f) {
                CmdSetAnimationClip("Attack_4_start");
            }
        }
        // After 1.4 s the navigator is sent back to wakingUpPosition and the patrol resumes from
        // GoToPosition1.
        if (behaviorMode == BehaviorMode.Hit) {
            if (Time.time > timeThisBehaviorModeStarted + 1.4f) {
                heliNavigator.GoToTarget(wakingUpPosition.transform);
                ChangeBehaviorMode(BehaviorMode.GoToPosition1);
            }
        }
        if (behaviorMode == BehaviorMode.Chase) {
            if (Time.time > timeThisBehaviorModeStarted + 1.0f) {
                Vector3 heading = heliNavigator.targetPosition - transform.position;
                Vector3 dir = heading.normalized;
                tv2.x = dir.x;
                tv2.y = dir.y;

                if (heading.sqrMagnitude < inRangeDistance  * inRangeDistance || sawSomethingInteresting) {
                    ChangeBehaviorMode(BehaviorMode.Chase);
                }
            }
        }
        if (behaviorMode == BehaviorMode.Dying) {
            // The camera is pinned to the boss every frame until the stone cutscene returns it to
            // the player at 1 second; after 3 seconds the death event fires once, as the mode
            // moves on.
            if (Time.time < timeThisBehaviorModeStarted + 1.0f) {
                mainCameraSimpleFollow.FollowObject(cameraTargetHint);
            }
            if (Time.time > timeThisBehaviorModeStarted + 3.0f) {
                OnDeathServer.Invoke();
                ChangeBehaviorMode(BehaviorMode.Dying2);
            } else if (Time.time > timeThisBehaviorModeStarted) {
                CmdSetAnimationClip("Die_1");
            }
        }
        if (behaviorMode == BehaviorMode.Dying2) {
           
        }
    }

    /// <summary>
    /// The only shown way into Dying.
    /// </summary>
    public void HeartHealthExhausted() {
        ChangeBehaviorMode(BehaviorMode.Dying);
    }

    /// <summary>
    /// Spawns an explosion at the boss and removes the boss on the server and its clients.
    /// </summary>
    void OnHealthExhausted() {
        GameObject explosion = Instantiate(explosionPrefab, transform.position, Quaternion.identity);
        NetworkServer.Spawn(explosion);
        NetworkServer.Destroy(gameObject);
    }

    /// <summary>
    /// Invoked once, when Dying has lasted 3 s, just before switching to Dying2.
    /// </summary>
    public UnityEvent OnDeathServer;
    public Vector3 chaseOffset;
}
