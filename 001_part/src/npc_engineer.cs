/*
 * Runs an engineer NPC whose movement is decided only on the server. Each physics step checks what
 * the bottom collider zone touches to tell falling from standing. When standing, the child
 * detection zones choose between running to its team's helicopter, walking to and hacking an
 * engineer station, marching along a stored heading, or idling. The server sets the animation clip
 * and sends it to clients by RPC, and a SyncVar holds the current clip for clients that start
 * later. When health runs out it plays a random death clip, shuts the NPC down everywhere and
 * destroys the networked object after a delay, and the spawner recorded from OnNPCSpawned is then
 * asked to respawn.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using DarkTonic.MasterAudio;
public class npc_engineer : NetworkBehaviour
{
    private EntityStats entityStats;
    private EntityDetection friendZone;
    private MonobehaviourDetection fixItDetectionZone;
    private MonobehaviourDetection fixItZone;
    private EntityDetection dontContinueWalkingZone;
    private ColliderDetection bottomDetectionZone;
    private bool canBePickedUp;
    private Rigidbody rigidbody;
    /// <summary>
    /// Marching heading. Its y is changed by preferred-direction ground, walls, SetDirection and
    /// GotReleased, and it is put back onto the body on every marching or idle step.
    /// </summary>
    private Vector3 originalEulerAngles;
	private Animation bodyAnimation;
	private Animator bodyAnimator;
    private Vector3 velocity = Vector3.zero;
    public float marchingSpeed = 5f;
    public float attackSpeed = 8f;
    public bool canRunToHeli = true;
    public float distanceToLoadIntoHelicopter = 0.3f;
    public float timeBetweenShots = 1f;
	public bool shootDynamicProps = true;
	public float timeToDestroyGameObjectAfterDeath = 5f;

    private bool _isDead;

    public bool isDead()
    {
        return _isDead;
    }

    private NPCSpawn npcSpawn;
    /// <summary>
    /// Only the server stores the spawner, so on clients npcSpawn stays null and OnDestroy never
    /// requests a respawn there.
    /// </summary>
    void OnNPCSpawned( GameObject NPCSpawn ) {
        if( !isServer ) { return; }
        var spawn = NPCSpawn.GetComponent<NPCSpawn>();
        if( spawn != null ) {
            npcSpawn = spawn;
        }
    }

    public void SetCanRunToHeli( bool canRunToHeli ) {
        this.canRunToHeli = canRunToHeli;
    }

    string lastAnimationClipName;
    /// <summary>
    /// Clients read this clip in OnStartClient, so one that starts after the last RPC still shows
    /// the current animation.
    /// </summary>
    [SyncVar] string currentAnimationClipName;
    float stopMovingUntilTime;

    /// <summary>
    /// The SyncVar is written on every call, but the crossfade and RPC run only when the clip
    /// changes. FixedUpdate can pass "walk" on every step without restarting the fade or sending an
    /// RPC each time.
    /// </summary>
    [Server] void ServerSetAnimationClip(string clipName) {
        currentAnimationClipName = clipName;
        if( lastAnimationClipName == clipName ) {
            return;
        } else {
            lastAnimationClipName = clipName;
        }
        SetAnimationClip( clipName );
        RpcSetAnimationClip(clipName);
    }

    [ClientRpc] void RpcSetAnimationClip(string clipName) {
        // A host is both server and client and already played the clip in ServerSetAnimationClip.
        if( isServer ) { return; }
        SetAnimationClip( clipName );
    }

    /// <summary>
    /// Works with either a legacy Animation or an Animator on the Body child, and drives both if
    /// both exist. The Animator fade length is a normalized 0.05 of the state's length.
    /// </summary>
    void SetAnimationClip(string clipName) {
        if(bodyAnimation)
            bodyAnimation.CrossFade( clipName );
        if(bodyAnimator)
            bodyAnimator.CrossFade( clipName, 0.05f );
    }

    void Awake()
    {
        canBePickedUp = GetComponent<CanBePickedUp>() != null;
        rigidbody = GetComponent<Rigidbody>();
        velocity = transform.TransformDirection(Vector3.forward * marchingSpeed);
        entityStats = gameObject.GetComponent<EntityStats>();

        bodyAnimation = transform.Find("Body").GetComponent<Animation>();
        bodyAnimator = transform.Find("Body").GetComponent<Animator>();
		Assert.assert( bodyAnimation != null || bodyAnimator != null, "Could not get Body animation child" );

        friendZone = transform.Find("Friend Zone").GetComponent<EntityDetection>();
        Assert.assert(friendZone != null, "Could not get friendZone child");

        fixItDetectionZone = transform.Find("Fix It Detection Zone").GetComponent<MonobehaviourDetection>();
        Assert.assert(fixItDetectionZone != null, "Could not get fixItDetectionZone child");
        fixItZone = transform.Find("Fix It Zone").GetComponent<MonobehaviourDetection>();
        Assert.assert(fixItZone != null, "Could not get fixItZone child");

        dontContinueWalkingZone = transform.Find("Dont Continue Moving Zone").GetComponent<EntityDetection>();
        Assert.assert(dontContinueWalkingZone != null, "Could not get dontContinueWalkingZone child");

        bottomDetectionZone = GetComponent<ColliderDetection>();
        Assert.assert(bottomDetectionZone != null, "Could not get bottomDetectionZone child");

        // Takes the spawn-time rotation as the first marching heading.
        originalEulerAngles = rigidbody.transform.eulerAngles;
    }

    public override void OnStartServer() {
        ServerSetAnimationClip("falling");
    }

    public override void OnStartClient() {
        SetAnimationClip( currentAnimationClipName );
    }

    public void GotPickedUp()
    {
		Assert.assert( isServer, string.Empty );
	}

    public void GotReleased()
    {
		Assert.assert( isServer, string.Empty );
		// After being carried, the NPC keeps facing the way it was dropped instead of its old
		// heading.
		originalEulerAngles.y = transform.eulerAngles.y;
	}

	bool falling = true;
    public bool IsFalling()
    {
        return falling;
    }

    public bool printStateForDebug = false;
    float lastTimeHitWallRegistered = 0;

    /// <summary>
    /// Only the server runs this, and it stops once _OnHealthExhausted has set _isDead.
    /// </summary>
    void FixedUpdate()
    {
        if(!isServer)
            return;

        if(isDead())
            return;
        
        // Starts out falling, and any non-wall collider under the NPC clears this for the step.
        falling = true;

        var stopWalking = false;

        var colliders = bottomDetectionZone.GetVisibleColliders();
        foreach (var c in colliders)
        {
            if (!c) 
                continue;
            
            // Players and falling paratroopers are skipped, so the NPC never counts them as
            // support.
            if (c.gameObject.tag == "Player") {
                continue;
            }
            var npc = c.gameObject.GetComponent<npc_paratrooper>();
            if (npc && npc.IsFalling()) {
                continue;
            }

            var ground = c.GetComponent<Ground>();
            var wall = c.GetComponent<Wall>();

            if (!wall) {
                falling = false;
            }

            // Preferred-direction ground wins over the wall check on the same collider because of
            // the else-if.
            if(ground && ground.usePreferredYDirection)  
            {
                originalEulerAngles.y = ground.GetPreferredYDirection(entityStats.gameObject, entityStats.team);
            }
            else if (wall && Time.time - lastTimeHitWallRegistered > 0.25f) 
            {
                lastTimeHitWallRegistered = Time.time;
                originalEulerAngles.y = (originalEulerAngles.y % 360 == 90 ? 270 : 90);
            }

            if (ground && ground.stopWhenStandingHere) {
                stopWalking = true;
            }

        }

        if (entityStats.inStopZone) {
            stopWalking = true;
        }

        if(!falling)
        {
            if(printStateForDebug)
                Debug.Log("Not falling");
            EntityStats targetHeli = null;

            EngineerStation closestStation = null;
            foreach (var entity in dontContinueWalkingZone.GetVisible())
            {
                if(printStateForDebug)
                    Debug.Log("Found entity in dontContinueWalkingZone");

                // Each blocker pushes the stop time 0.1 s ahead, so the NPC stays stopped until
                // the zone has been empty for 0.1 s.
                stopMovingUntilTime = Time.time + 0.1f;
            }

            foreach (EngineerStation entity in fixItZone.GetVisible())
            {
				if (printStateForDebug)
					Debug.Log( "Found engineer station in fixItZone" );
                stopMovingUntilTime = Time.time + 0.1f;
            }
            foreach (EngineerStation entity in fixItDetectionZone.GetVisible()) 
            {
                if (printStateForDebug)
                    Debug.Log("Maybe seeing station");
                if(!entity) 
                {
                    continue;
                }
                // Holds the last non-null station the loop visits. No distances are compared.
                closestStation = entity;
                if(printStateForDebug)
                    Debug.Log("See engineer station");

            }

            foreach (var entity in friendZone.GetVisible())
            {
                if(!entity) 
                {
                    continue;
                }

                // Enemies stop the NPC, but dynamic props and engineer stations do not.
                if(entity.team != entityStats.team && entity.GetComponent<DynamicProp>() == null && entity.GetComponent<EngineerStation>() == null)
                {
                    stopMovingUntilTime = Time.time + 0.1f;
                    if(printStateForDebug)
                        Debug.Log("Found enemy in friend zone");
                }
                // Any Player-tagged entity becomes the candidate, and the last one seen wins. Its
                // team is checked only below.
                if (entity.tag == "Player")
                {
                    targetHeli = entity;
                }
            }

                
            bool foundMyTeamsHeli = false;

            // All four must hold. An NPC without CanBePickedUp, or one with canRunToHeli cleared,
            // never runs to a helicopter.
            if(canRunToHeli && canBePickedUp && targetHeli != null && targetHeli.team == entityStats.team) 
            {
                foundMyTeamsHeli = true;
            }

            if(foundMyTeamsHeli)
            {
                if(printStateForDebug)
                    Debug.Log("Running to heli");

                ServerSetAnimationClip("run");
                Vector3 euler = rigidbody.transform.rotation.eulerAngles;
                var targetHeliPosition = targetHeli.transform.position;
                // Turning happens only around y and follows the x axis: 90 if the helicopter is to
                // the right, otherwise -90.
                if (targetHeliPosition.x > transform.position.x) 
                {
                    euler.y = 90;
                } else 
                {
                    euler.y = -90;
                }
                rigidbody.transform.eulerAngles = euler;
                rigidbody.velocity = rigidbody.transform.forward * attackSpeed;
            
            } else 
            {
                // The default is to stand still, and only the walk and march branches below set a
                // speed.
                rigidbody.velocity = Vector3.zero;
                if(closestStation != null) 
                {
                    Vector3 euler = rigidbody.transform.rotation.eulerAngles;
                    var stationPosition = closestStation.transform.position;
                    if (stationPosition.x > transform.position.x) 
                    {
                        euler.y = 90;
                    } else 
                    {
                        euler.y = -90;
                    }
                    rigidbody.transform.eulerAngles = euler;
                    // A station inside fixItZone keeps the stop time in the future, so each step
                    // plays "tinker" and calls OnBeingHacked. A blocker from the other zones also
                    // makes it hack while any station is seen.
                    if (Time.time >= stopMovingUntilTime) {
                        if (printStateForDebug)
                            Debug.Log("Walking to hack station");
                        rigidbody.velocity = rigidbody.transform.forward * attackSpeed;
                        ServerSetAnimationClip("walk");
                    } else 
                    {
                        if(printStateForDebug)
                            Debug.Log("Hacking");
                        ServerSetAnimationClip("tinker");
                        closestStation.OnBeingHacked( this );
                    }
                }
                else 
                {
                    // With no station seen, the body turns back to the stored marching heading.
                    rigidbody.transform.eulerAngles = originalEulerAngles;

                    // Marching needs both the timed stop to have passed and no stop ground or stop
                    // zone.
                    if (Time.time >= stopMovingUntilTime && !stopWalking)
                    {
                        if ( printStateForDebug)
                            Debug.Log ("Marching");
                        rigidbody.velocity = rigidbody.transform.forward * marchingSpeed;
                        ServerSetAnimationClip("walk");

                    }
                    else 
                    {
                        if ( printStateForDebug)
                            Debug.Log ("Stopped");
                        ServerSetAnimationClip("idle-1");
                    }
                        

                }
            }
        }
        else
        {
            if ( printStateForDebug)
                Debug.Log ("Falling");
            // Falling uses a fixed 5 units/s straight down instead of the rigidbody's gravity.
            rigidbody.velocity = Vector3.down * 5;
            ServerSetAnimationClip ("falling");
        }
    }

    [Server] 
    public void SetDirection(int y) 
    {
        // A y of 450 gives 90, while -90 or 0 give 270. Only a value congruent to 90 faces 90.
        originalEulerAngles.y = (y % 360 == 90 ? 90 : 270);
    }

    void OnDestroy()
    {
        // Runs for any destruction of the object, including the delayed NetworkServer.Destroy
        // after death.
        if(npcSpawn != null)
        {
            npcSpawn.RequestRespawn();
        }
    }

    void OnHealthExhausted() {
		Assert.assert (isServer, string.Empty);
        
        
        // The integer Range leaves out its upper bound, so this yields 0 to 3 and every case is
        // covered.
        switch(UnityEngine.Random.Range(0, 4))
        {
            case 0:
                ServerSetAnimationClip("death2");
                break;
            case 1:
                ServerSetAnimationClip("death3");
                break;
            case 2:
                ServerSetAnimationClip("death4");
                break;
            case 3:
                ServerSetAnimationClip("death1");
                break;
        }
        
        // The object is removed after timeToDestroyGameObjectAfterDeath seconds, which leaves time
        // for the death clip.
        StartCoroutine(_DestroyMeSoon());

		// Avoids double calling when executed as host
		if( isServer && !isClient ) {
			_OnHealthExhausted();
		}

		// Clients, including a host's own client side, run the shutdown through this RPC.
		RpcOnHealthExhausted();
    }

	[ClientRpc] void RpcOnHealthExhausted() {
		_OnHealthExhausted();
	}

	void _OnHealthExhausted() {
		// Setting this first makes FixedUpdate stop steering the body.
		_isDead = true;

		// Disable all functionality
		MasterAudio.PlaySound3DAtTransformAndForget("Common - Enemy - Engineer", transform, 1f, null, 0f, "Die");
		// With the collider gone and the rigidbody kinematic without gravity, the corpse stays
		// where it died and stops touching anything.
		Destroy(GetComponent<Collider>());
		GetComponent<Rigidbody>().isKinematic = true;
		GetComponent<Rigidbody>().useGravity = false;
		// The detection zones and stats are destroyed so the dead NPC neither blocks others nor
		// counts as an entity.
		Destroy(friendZone);
		Destroy(dontContinueWalkingZone);
		Destroy(entityStats);

		GetComponent<MiniMapEntity>().Hide();
	}

    /// <summary>
    /// NetworkServer.Destroy removes the object on every client too, which runs OnDestroy and the
    /// respawn request on the server.
    /// </summary>
    IEnumerator _DestroyMeSoon()
    {
        yield return new WaitForSeconds(timeToDestroyGameObjectAfterDeath);
        NetworkServer.Destroy(gameObject);
    }



}
