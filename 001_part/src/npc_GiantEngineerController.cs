/*
 * Runs a giant networked boss character: it plays animations, stops at set points along its path,
 * summons enemies near the local player, and tethers an energy ball with beams. Animation requests
 * go through CmdSetAnimationClip, which stores the clip in a SyncVar and sends RpcSetAnimationClip
 * so each client cross-fades the Animator on the "Body" child. Waypoint events from the Mover
 * component pick the clip for each leg and halt movement at waypoints 4 and 7. Summon checks how
 * many control panels are destroyed and how many spawned enemies are alive, then starts the
 * _Summon coroutine. That coroutine lights the antennas, picks a free spot 15 units from the
 * player, spawns through the shared spawner and flashes the ear beams.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;

public class npc_GiantEngineerController : NetworkBehaviour
{

    public GameObject eyeSpot;
    Animator bodyAnimator;
    /// <summary>
    /// Each earBeams entry at index i is paired with antennaGlowies[i], so there must be at least
    /// as many antennas as beams.
    /// </summary>
    public GameObject[] antennaGlowies;
    /// <summary>
    /// A single spawner is shared by every spawn path, and each call overwrites its prefab and
    /// position just before spawning.
    /// </summary>
    public NPCSpawn spawner;
    public float controlPanelFinalScale = 0.012f;
    public EntityStats[] controlPanels;

    /// <summary>
    /// Incremented once for each coroutine that Summon starts, even if that coroutine finds the
    /// spot blocked and spawns nothing.
    /// </summary>
    [ReadOnly]
    public int countOfSpawnedBaddies;

    // SYNIVARS BEGIN
    [SyncVar]
    string currentAnimationClipName;
    /// <summary>
    /// Held on the server side only, so that an unforced repeat of the same clip does not send
    /// another RPC.
    /// </summary>
    string lastAnimationClipName;

    [Command]
    void CmdSetAnimationClip(string clipName, bool force)
    {
        // The SyncVar is set before the repeat check, so it records the requested clip even when
        // no RPC goes out.
        currentAnimationClipName = clipName;
        if ( lastAnimationClipName == clipName && !force )
        {
            return;
        }

        lastAnimationClipName = clipName;
        RpcSetAnimationClip(clipName);
    }

    [ClientRpc]
    void RpcSetAnimationClip(string clipName)
    {
        SetAnimationClip(clipName);
    }

    private void SetAnimationClip(string clipName)
    {
        if (bodyAnimator)
        {
            // In CrossFade, 0.05 is a normalized transition time, measured as a fraction of the
            // target state's length.
            bodyAnimator.CrossFade(clipName, 0.05f);
        }
    }
    // SYNIVARS END


    // Use this for initialization
    void Awake()
    {
        // The Animator is expected on a child object named exactly "Body".
        bodyAnimator = transform.Find("Body").GetComponent<Animator>();
        Assert.assert(bodyAnimator != null, "Could not get Body animation child");
        // These handlers are subscribed in Awake, so they are in place before any Start runs, and
        // a Mover component must be present on this object.
        GetComponent<Mover>().onWaypointChanged += OnWaypointChanged;
        GetComponent<Mover>().onWaypointReached += OnWaypointReached;
    }

    void OnWaypointReached(int waypoint)
    {
        // At waypoint 4 the boss stops and plays "win". At waypoint 7 it idles, stops and tells
        // the level manager that phase 3 can begin.
        if ( waypoint == 4 )
        {
            GetComponent<Mover>().keepGoing = false;
            CmdSetAnimationClip("win", true);
        }
        if ( waypoint == 7 )
        {
            CmdSetAnimationClip("idle-01 1", true);
            GetComponent<Mover>().keepGoing = false;
            VulcantLevel4Management.GetInstance().OnFinishedMovingToPhase3();

        }
    }

    void OnWaypointChanged( int currentWaypoint, int nextWaypoint )
    {
        // Each waypoint index starts the clip for the next leg: 1 turns right, 2 and 5 walk, and 3
        // and 6 turn left.
        if( currentWaypoint == 1 )
        {
            CmdSetAnimationClip("Turn Right", true);
        }
        if (currentWaypoint == 2)
        {
            CmdSetAnimationClip("Walk", true);
        }
        if (currentWaypoint == 3)
        {
            CmdSetAnimationClip("Turn Left", true);
        }
        if (currentWaypoint == 5)
        {
            CmdSetAnimationClip("Walk", true);
        }
        if (currentWaypoint == 6)
        {
            CmdSetAnimationClip("Turn Left", true);
        }
    }

    /// <summary>
    /// The antennas, panels and beams start hidden and are shown later by SpawnControlPanelsAppear,
    /// _Summon or SpawnEvilDrGragEnergyBall.
    /// </summary>
    void Start()
    {
        // We start off with the antenna covers closed
        foreach ( GameObject antennaGlowy in antennaGlowies )
        {
            antennaGlowy.SetActive(false);
        }

        foreach (EntityStats controlPanel in controlPanels)
        {
            controlPanel.gameObject.SetActive(false);
        }

        foreach (LineRenderer beam in earBeams)
        {
            beam.gameObject.SetActive(false);
        }
    }

    void Update ()
    {		
	}

    public void Grow()
    {
        CmdSetAnimationClip("Grow", true);
    }

    public void SpawnControlPanelsAppear()
    {

        foreach (EntityStats controlPanel in controlPanels)
        {
            controlPanel.gameObject.SetActive(true);
            // Each panel gets a pooled particle effect at its own position.
            F3DPool.instance.Spawn(spawnParticlesPrefab.transform, controlPanel.transform.position, Quaternion.identity, null);
        }
    }


    ///// CODE FOR SPAWNING BADDIES BEGIN


    [HideInInspector]
    public int controlPanelsDestroyed = 0;
    public LineRenderer[] earBeams;
    HashSet<EntityStats> spawnedBaddies = new HashSet<EntityStats>();
    public GameObject spawnParticlesPrefab;
    public int maxLivingSpawnedBaddies = 5;
    public int maxCountOfSpawnedBaddies = 10;


    public void NotifyControlPanelDestroyed()
    {
        // Summon compares this count with controlPanels.Length.
        controlPanelsDestroyed++;
    }

    /// <summary>
    /// Counts tracked entities that are neither null nor dead and prunes the dead ones. For
    /// example, with entries {null, dead, alive} it returns 1 and removes the dead entry. Every
    /// tracked entity must have a HelicopterController, because its isDead flag is read directly.
    /// </summary>
    public int GetNumberOfActiveBaddies()
    {
        int spawnedBaddiesCount = 0;
        // Dead entries are gathered into a second set first, because removing from a HashSet while
        // enumerating it throws.
        HashSet<EntityStats> deadHelicopters = new HashSet<EntityStats>();
        foreach( EntityStats spawnedBaddie in spawnedBaddies )
        {
            if( spawnedBaddie == null )
            {
                continue;
            }
            
            HelicopterController heli = spawnedBaddie.GetComponent<HelicopterController>();
            if( spawnedBaddie.isDead() || heli.isDead)
            {
                deadHelicopters.Add(spawnedBaddie);
                continue;
            }
            spawnedBaddiesCount++;
        }

        foreach (EntityStats deadHeli in deadHelicopters)
        {
            spawnedBaddies.Remove(deadHeli);
        }
        
        if( spawnedBaddies.Contains(null) )
        {
            spawnedBaddies.Remove(null);
        }
        return spawnedBaddiesCount;
    }

    public void Lose()
    {
        CmdSetAnimationClip("Lose",true);
    }

    public void Pain()
    {
        CmdSetAnimationClip("Hurt", true);
    }

    public void DestroyAllSpawnedBaddies()
    {
        foreach ( EntityStats spawnedBaddie in spawnedBaddies ) 
        {
            if( spawnedBaddie == null )
            {
                continue;
            }
            spawnedBaddie.CmdInstantKill();
        }
    }
    
    /// <summary>
    /// Returns false only when every panel is destroyed, after playing "Hurt". With 3 panels and 3
    /// destroyed, it returns false. At the living cap it returns true without spawning.
    /// </summary>
    public bool Summon(GameObject prefabToSpawn)
    {
        // Once every control panel is destroyed, you can't summon
        if (controlPanelsDestroyed >= controlPanels.Length )
        {
            Pain();
            return false;
        }

        if( GetNumberOfActiveBaddies() >= maxLivingSpawnedBaddies )
        {
            return true;
        }
        StartCoroutine( _Summon(prefabToSpawn) );
        countOfSpawnedBaddies++;
        return true;
    }

    /// <summary>
    /// Spawns at once, with no animation or beams, at a chosen distance. It returns null at the
    /// living cap or when any collider lies within 3 units of the target, including a
    /// WindController.
    /// </summary>
    public GameObject SpawnBaddie( GameObject prefabToSpawn, float distance = 15f)
    {
        if( GetNumberOfActiveBaddies() >= maxLivingSpawnedBaddies )
        {
            return null;
        }

        // Spawn a bad guy near the player
        Vector3 playerPosition = SceneManagement.GetInstance().localPlayer.transform.position;
        // insideUnitCircle is a Vector2, so the offset lies in the X/Y plane with z = 0. For
        // example, (0.6, 0.8) times 15 gives (9, 12, 0) from the player.
        Vector3 offset = Random.insideUnitCircle.normalized;
        Vector3 target = playerPosition + offset * distance;

        Collider[] hitColliders = Physics.OverlapSphere(target, 3f);
        if (hitColliders.Length > 0)
        {
            return null;
        }
        spawner.prefabToSpawn = prefabToSpawn;
        spawner.transform.position = target;
        GameObject newGO = spawner.ForceSpawnNowWithReturn();
        EntityStats newES = EntityStats.Get(newGO);
        if ( newES != null )
        {
            spawnedBaddies.Add(newES);
        }
        else
        {
            Debug.LogError("Should not be here. Spawned prefab " + prefabToSpawn.name + " does not have an EntityStats");
        }
        
        return newGO;
    }


    IEnumerator _Summon(GameObject prefabToSpawn)
    {
        // Lift the antennas
        CmdSetAnimationClip("Summon", true);
        foreach( GameObject antennaGlowy in antennaGlowies )
        {
            antennaGlowy.SetActive(true);
        }

        // The player position is read after this one-second wait, so the spawn point follows where
        // the player is by then.
        yield return new WaitForSeconds(1f);

        // Spawn a bad guy near the player
        Vector3 playerPosition = SceneManagement.GetInstance().localPlayer.transform.position;
        Vector3 offset = Random.insideUnitCircle.normalized;
        Vector3 target = playerPosition + offset * 15f;

        // If you're trying to spawn on top of something, don't
        Collider[] hitColliders = Physics.OverlapSphere(target, 3f);
        // Colliders carrying a WindController are ignored here. Any other collider within 3 units
        // cancels the spawn.
        bool foundAValidCollider = false;
        foreach( Collider collider in hitColliders )
        {
            if (collider.GetComponent<WindController>() != null)
            {
                continue;
            }
            foundAValidCollider = true;
            break;
        }

        if( !foundAValidCollider )
        {
            // Send the lightning beams
            int count = 0;

            foreach (LineRenderer beam in earBeams)
            {
                // Each beam runs from the spawn point to its paired antenna.
                beam.SetPosition(0, target);
                beam.SetPosition(1, antennaGlowies[count].transform.position);
                beam.gameObject.SetActive(true);
                count++;
            }
            spawner.prefabToSpawn = prefabToSpawn;
            spawner.transform.position = target;
            GameObject newGO = spawner.ForceSpawnNowWithReturn();
            EntityStats newES = EntityStats.Get(newGO);
            if (newES != null)
            {
                spawnedBaddies.Add(newES);
            }
            else
            {
                Debug.LogError("Should not be here. Spawned prefab " + prefabToSpawn.name + " does not have an EntityStats");
            }

            // The beams stay visible for 0.2 seconds.
            yield return new WaitForSeconds(0.2f);

            foreach (LineRenderer beam in earBeams)
            {
                beam.gameObject.SetActive(false);
            }
        }

        // The antennas switch off whether or not anything spawned.
        foreach (GameObject antennaGlowy in antennaGlowies)
        {
            antennaGlowy.SetActive(false);
        }
    }

    ///// CODE FOR SPAWNING BADDIES END



    ///// CODE FOR SPAWNING A DR GRAG ENERGY BALL BEGIN
    
    public GameObject evilDrGragEnergyBallPrefab;
    /// <summary>
    /// Only the most recent ball is kept, so a second spawn replaces this reference before the
    /// first ball is hidden.
    /// </summary>
    GameObject evilDrGragEnergyBall;

    public void SpawnEvilDrGragEnergyBall()
    {
        Vector3 playerPosition = SceneManagement.GetInstance().localPlayer.transform.position;
        Vector3 offset = Random.insideUnitCircle.normalized;
        Vector3 target = playerPosition + offset * 15f;

        spawner.prefabToSpawn = evilDrGragEnergyBallPrefab;
        spawner.transform.position = target;
        evilDrGragEnergyBall = spawner.ForceSpawnNowWithReturn();

        int count = 0;

        foreach (LineRenderer beam in earBeams)
        {
            // The tracker component keeps the beam attached to the antenna and the ball as they
            // move. The SetPosition calls only give the starting endpoints.
            LineRendererUpdateLinePosition super = beam.GetComponent<LineRendererUpdateLinePosition>();
            super.transformsToTrack[0] = antennaGlowies[count].transform;
            super.transformsToTrack[1] = evilDrGragEnergyBall.transform;
            beam.SetPosition(0, target);
            beam.SetPosition(1, antennaGlowies[count].transform.position);
            beam.gameObject.SetActive(true);
            count++;
        }

        foreach (GameObject antennaGlowy in antennaGlowies)
        {
            antennaGlowy.SetActive(true);
        }
        
    }

    public void HideEvilDrGragEnergyBall()
    {
        foreach (GameObject antennaGlowy in antennaGlowies)
        {
            antennaGlowy.SetActive(false);
        }

        foreach (LineRenderer beam in earBeams)
        {
            beam.gameObject.SetActive(false);
        }

        // Destroys the ball created by the last SpawnEvilDrGragEnergyBall call, after the antennas
        // and beams are turned off.
        Destroy(evilDrGragEnergyBall);
    }
    ///// CODE FOR SPAWNING A DR GRAG ENERGY BALL END
}
