/*
 * Runs one team's base on the server. Credits accrue on a timer up to maxCredits, and client
 * orders spend them to queue unit prefabs. Update spawns the oldest queued prefab once the spawn
 * area is empty. AddCreditsSource doubles the deposit amount and RemoveCreditsSource restores it.
 * Bomb hits lower baseLives; reaching zero, or an enemy nuke truck arriving, marks the base dead,
 * which halts Update. It also starts a blow-up effect on clients that also targets the units this
 * base spawned.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

using DarkTonic.MasterAudio;

public class BaseControl : NetworkBehaviour {

    public GameObject        tankPrefab;
    public GameObject     paratrooperPrefab;
    public GameObject    megatrooperPrefab;
    public GameObject       engineerPrefab;
    public GameObject       nukeTruckPrefab;

    public Mover door;

    public int maxCredits = 1000;

    public int creditsDepositAmount = 1;

    /// <summary>
    /// Captured in Awake from the inspector value so doubling never compounds: with a base amount
    /// of 1, two AddCreditsSource calls in a row still give 2, not 4, and RemoveCreditsSource
    /// restores 1.
    /// </summary>
    private int originalCreditsDepositAmount = 1;

    public float creditsDepositPeriod = 1f; // How often credits are deposited (in seconds)

    [SyncVar]
    public int credits;

    [SyncVar]
    public int lives = 1;

    public int maxLives = 3;

    [SyncVar]
    public int baseLives = 3;

    public int baseMaxLives = 3;

    public int team = 1;

    private Transform        spawnTransform;
    private EntityDetection  spawnLimiter;

    public TriggerDestroyByType NPCDestroyer;
    public TriggerByType nukeTruckDetector;

    private GameObject       forceFieldFront;
    private GameObject       forceFieldBack;
    private GameObject       smoke;
    public ParticleSystem    explosion;

    /// <summary>
    /// Minimum seconds between spawn attempts in Update; a queued order blocked by an occupied
    /// spawn area is retried on a later attempt.
    /// </summary>
    private float waitTime = 0.25f;

    float lastTimeCreditsDeposited;

    public bool isPlaying = true;

    /// <summary>
    /// Server-only order queue: orders are pushed at the front and spawned from the back, so units
    /// appear in the order they were bought.
    /// </summary>
    private LinkedList<GameObject> listOfPrefabsOrdered;

    private bool isDead = false;

    /// <summary>
    /// Every unit this base spawned, kept for the blow-up kill pass; destroyed units compare equal
    /// to null and are skipped there.
    /// </summary>
    private LinkedList<GameObject> spawnedObjects = new LinkedList<GameObject>();

    // Store time instead of a co-routine, thus avoiding unpredictable timing during lag
    private float lastSpawnTime = 0;

    public UnityEvent OnDestroyedClient;

    public enum Units
    {
        None,
        Engineer,
        Paratrooper,
        Megatrooper,
        Tank,
        NukeTruck,
        Helicopter
    };

    /// <summary>
    /// Price table shared by CanOrderObject and ServerOrderObject; every Units value has an entry,
    /// so lookups do not throw.
    /// </summary>
    public static Dictionary<Units, int> UnitsCost = new Dictionary<Units, int>() 
    { 
        { Units.None, 0 }, 
        { Units.Engineer, 10 }, 
        { Units.Paratrooper, 10 },
        { Units.Megatrooper, 10 },
        { Units.Tank, 20 }, 
        { Units.NukeTruck, 20 }, 
        { Units.Helicopter, 30 }
    };

    void Awake()
    {
        originalCreditsDepositAmount = creditsDepositAmount;


        listOfPrefabsOrdered = new LinkedList<GameObject>();
        
        Assert.assert(NPCDestroyer != null, "NPCDestroyer != null");
        Assert.assert(door != null, "door != null");
        Assert.assert(nukeTruckDetector != null, "nukeTruckDetector != null");

        forceFieldFront = transform.Find("Force Field").Find("Force Field Mesh Front").gameObject;
        Assert.assert(forceFieldFront != null, "Could not get forceField front");

        forceFieldBack = transform.Find("Force Field").Find("Force Field Mesh Back").gameObject;
        Assert.assert(forceFieldBack != null, "Could not get forceField back");

        smoke = transform.Find("Smoke").gameObject;
        Assert.assert(smoke != null, "Could not get smoke back");

        Assert.assert(explosion != null, "explosion != null");
    }

    // Use this for initialization
    void Start () {
        spawnLimiter = transform.Find ("Spawn Limiter").GetComponent<EntityDetection> ();
        Assert.assert (spawnLimiter != null, "Could not get spawnLimiter child");

        spawnTransform = transform.Find ("SpawnTransform").gameObject.transform;

        // Exempts this base's own units from its NPC destroyer and its own nuke trucks from its
        // detector.
        NPCDestroyer.teamToNotDestroy = team;
        nukeTruckDetector.teamToIgnore = team;
        // The server resets base lives to the configured maximum, overriding any inspector value
        // of the synced field; a client that joins later keeps the synced value.
        if (isServer) baseLives = baseMaxLives;
    }
	
	// Update is called once per frame
	void Update () {
        if (!isServer)
        {
            return;
        }

        if (isDead)
        {
            return;
        }

        if (!isPlaying)
        {
            return;
        }

        // Deposits at most once per period and clamps to maxCredits: credits 995 with a deposit of
        // 10 and a max of 1000 gives 1000. The timer is only reset on a deposit, so after spending
        // from a full balance the next deposit comes at once.
        if (Time.time - lastTimeCreditsDeposited >= creditsDepositPeriod && credits < maxCredits)
        {
            credits = Mathf.Min(credits + creditsDepositAmount, maxCredits);
            lastTimeCreditsDeposited = Time.time;
        }

        // Strict comparison: with waitTime 0.25 and an attempt at 1.0, the next attempt comes only
        // after 1.25.
        if (Time.time - waitTime > lastSpawnTime)
        {
            lastSpawnTime = Time.time;
            LinkedListNode<GameObject> last = listOfPrefabsOrdered.Last;

            if (last != null)
            {
                // A false result means the spawn area was occupied; the order stays at the back
                // and is retried.
                bool spawned = SpawnObject(last.Value);

                // Pull the queued ordered item once it spawns
                if (spawned)
                {
                    listOfPrefabsOrdered.RemoveLast();
                }
            }
        }
    }

    [Server]
    public void AddCreditsSource(npc_engineer engineer, EngineerStation engineerStation)
    {
        Debug.Log("ADD CREDITS SOURCE " + engineer);
        creditsDepositAmount = originalCreditsDepositAmount * 2;
    }

    [Server]
    public void RemoveCreditsSource(npc_engineer engineer, EngineerStation engineerStation)
    {
        Debug.Log("REMOVE CREDITS SOURCE");
        creditsDepositAmount = originalCreditsDepositAmount;
    }


    /// <summary>
    /// Checks against the synced credits value; ServerOrderObject repeats the check against the
    /// server's own value.
    /// </summary>
    public bool CanOrderObject(Units unit)
    {
        int cost = UnitsCost[unit];

        if (credits < cost)
            return false;

        return true;
    }

    [Command]
    public void CmdOrderObject(Units unit)
    {
        ServerOrderObject(unit);
    }

    [Server]
    public void ServerOrderObject(Units unit)
    {
        // An unaffordable order is dropped with no change: 15 credits and a Tank costing 20 simply
        // returns.
        int cost = UnitsCost[unit];

        if (credits < cost)
            return;

        if (unit == Units.Tank)
        {
            listOfPrefabsOrdered.AddFirst(tankPrefab);
            credits = credits - cost;
        } 
        else if (unit == Units.Engineer)
        {
            listOfPrefabsOrdered.AddFirst(engineerPrefab);
            credits = credits - cost;
        } 
        else if (unit == Units.Paratrooper)
        {
            listOfPrefabsOrdered.AddFirst(paratrooperPrefab);
            credits = credits - cost;
        } 
        else if (unit == Units.Megatrooper)
        {
            listOfPrefabsOrdered.AddFirst(megatrooperPrefab);
            credits = credits - cost;
        }
        else if (unit == Units.NukeTruck)
        {
            listOfPrefabsOrdered.AddFirst(nukeTruckPrefab);
            credits = credits - cost;
        }
        else if (unit == Units.Helicopter && lives < maxLives)
        {
            lives = lives + 1;
            credits = credits - cost;
        }
    }

    private bool SpawnObject(GameObject prefabToSpawn)
    {
        Assert.assert(isServer, "isServer");

        //Check to make sure there isn't already someone spawning?
        bool hasPerson = false;
        // Any visible EntityStats in the Spawn Limiter blocks spawning, so the loop stops at the
        // first one.
        foreach (EntityStats g in spawnLimiter.GetVisible())
        {
            hasPerson = true;
            break;
        }

        if (hasPerson)
        {
            return false;
        }

        // The prefab needs an EntityStats component; its team is set before NetworkServer.Spawn so
        // the value is in place when the object is spawned.
        GameObject newObject = Instantiate(prefabToSpawn, spawnTransform.position, spawnTransform.rotation);

        EntityStats entityStats = newObject.GetComponent<EntityStats>();

        entityStats.team = this.team;

        NetworkServer.Spawn(newObject);

        spawnedObjects.AddLast(newObject);

        // Opens the door by sending it to waypoint 1 after each spawn; this is skipped when the
        // door is missing or inactive.
        if (door && door.isActiveAndEnabled)
        {
            door.GoToWaypoint(1);
        }

        return true;
    }


    [ClientRpc]
    private void RpcOnCompletelyBlownUp()
    {
        OnDestroyedClient.Invoke();
    }

    // Sent from server to all clients
    [ClientRpc]
    public void RpcBlowUp(float initialDelay, float smokeToExplosionDelay)
    {
        StartCoroutine(BlowUpAndDisableEffects(initialDelay, smokeToExplosionDelay));
    }

    /// <summary>
    /// Runs on each client: waits initialDelay, shows the smoke, waits smokeToExplosionDelay, then
    /// hides both force field meshes and plays the explosion.
    /// </summary>
    private IEnumerator BlowUpAndDisableEffects(float initialDelay, float smokeToExplosionDelay)
    {
        yield return new WaitForSeconds(initialDelay);

        smoke.SetActive(true);

        yield return new WaitForSeconds(smokeToExplosionDelay);

        forceFieldFront.SetActive(false);
        forceFieldBack.SetActive(false);

        if (explosion != null)
            explosion.Play();

        // The sound plays at the base's own transform when no explosion is assigned.
        MasterAudio.PlaySound3DAtTransformAndForget("Less Common - Prop - Giant Bomb", explosion != null ? explosion.transform : transform);        

        // Destroyed units and units without EntityStats are skipped.
        foreach (GameObject g in spawnedObjects)
        {
            if (g == null) continue;

            EntityStats spawnedObjStats = g.GetComponent<EntityStats>();

            if (spawnedObjStats == null) continue;

            spawnedObjStats.CmdInstantKill();
        }
    }
    
    // Only called from server... no client sync for this
    [Server]
    public void OnBombed()
    {
        Debug.Log("On bombed: " + baseLives);
        // Clamped so hits after reaching zero do not go negative; the game manager is still
        // notified of every hit.
        baseLives = Mathf.Max(baseLives - 1, 0);

        // No more lives.... destroy, once
        if (baseLives == 0 && !isDead)
        {
            RpcBlowUp(0.0f, 0.0f);

            door.GoToWaypoint(1);
            door.resetAfterInactivityTime = 0.0f; // so it stops looping

            // Setting isDead stops Update from depositing credits or spawning further units.
            isDead = true;
            RpcOnCompletelyBlownUp();
        }


        // SendMessage with DontRequireReceiver ignores a missing receiver method.
        GamePlayManagement.GetInstance ().SendMessage ("OnBombDeliveredAgainstTeam", this, SendMessageOptions.DontRequireReceiver);
    }

    // Different from being bombed because only the NukeTruck can do this
    public void OnEnemyNukeTruckArrived()
    {
        Assert.assert(isServer, "isServer");

        // Unlike a bomb hit, lives drop straight to zero and the blow-up is delayed: 2 s until
        // smoke, then 1 s more until the explosion.
        baseLives = 0;

        Debug.Log("Enemy Nuke Truck Arrived");

        RpcBlowUp(2.0f, 1.0f);

        door.GoToWaypoint(1);
        door.resetAfterInactivityTime = 0.0f; // so it stops looping

        isDead = true;
        RpcOnCompletelyBlownUp();

        // Kills the spawned units directly on the server in addition to the client-side blow-up
        // pass.
        foreach (GameObject g in spawnedObjects)
        {
            if (g == null) continue;

            EntityStats spawnedObjStats = g.GetComponent<EntityStats>();

            if (spawnedObjStats == null) continue;

            spawnedObjStats.ServerInstantKill();
        }

        // Reported to GamePlayManagement under a message name separate from a bomb hit.
        GamePlayManagement.GetInstance ().SendMessage ("OnEnemyNukeTruckArrived", this, SendMessageOptions.DontRequireReceiver);
    }
}
