/*
 * Runs a level against a server-controlled enemy helicopter. Once the initial conversation ends,
 * the server spawns the enemy heli at a random team-2 spawn, sets its speed, fire rate and HP,
 * totals the cost of the parade units and lets both bases play. Update runs on the server only. It
 * re-evaluates the heli's target at most once per updateHeliPeriod, orders a new helicopter for
 * the enemy base when that base has no lives and its heli is dead, and orders the whole units list
 * as a parade when credits allow. UpdateState applies the targeting priorities and carries
 * timeUntilNextStateChange and enemyWantsToHeal between calls.
 */
using UnityEngine;
using UnityEngine.Networking;

public class RainbowLevel2Controller : NetworkBehaviour
{
    public BaseControl myBaseControl;
    public BaseControl theirBaseControl;

    /// <summary>
    /// Seconds between target re-evaluations; Update compares it with the time elapsed since
    /// lastTimeUpdateHeli.
    /// </summary>
    public float updateHeliPeriod = 1;
    public float timeToRespawn = 5;

    public float enemyHeliSpeed = 20;
    public float enemyHeliTimeBetweenShots = 0.8f;
    public int enemyHeliHP = 150;

    /// <summary>
    /// Healing uses two thresholds: the heli starts healing below runToHealBelowHP and, once
    /// started, keeps healing until it reaches healUntilAboveHP. With 75 and 125, hp 70 starts it,
    /// hp 100 keeps it going and hp 125 ends it.
    /// </summary>
    public int runToHealBelowHP = 75;
    public int healUntilAboveHP = 125;

    public GameObject enemyHeliPrefab;
    private HelicopterController enemyHeli;
    
    public float minTimeBetweenParades = 10;
    
    /// <summary>
    /// Units ordered together as one parade; their summed cost becomes totalPrefabsCost, the credit
    /// threshold for a parade.
    /// </summary>
    public BaseControl.Units[] units;
    private int totalPrefabsCost;

    private float lastTimeUpdateHeli = 0;
    
    public GameObject healingTransformHint;
    public GameObject nukeTruckPanicHint;
    public GameObject forceField;

    private bool isPlaying = false;
    /// <summary>
    /// An absolute Time.time before which UpdateState keeps the current target instead of picking a
    /// new one.
    /// </summary>
    private float timeUntilNextStateChange = 0;
    private bool enemyWantsToHeal = false;
    /// <summary>
    /// Holds the Time.time at which the last parade was ordered, and stays zero until the first
    /// parade.
    /// </summary>
    private float timeSinceLastParade = 0;

    void Awake()
    {
    }

    void Start()
    {
        SceneManagement.GetInstance().ShowCamera(SpaceShipController.GetInstance().camera);
        DialogManager.GetInstance().PlayFromBeginning("initialConversation");

        // Both bases stay idle until OnInitialConversationFinished turns them on.
        myBaseControl.isPlaying = false;
        theirBaseControl.isPlaying = false;
    }

    [Server]
    public void OnInitialConversationFinished()
    {
        SceneManagement.GetInstance().TransitionFromSpaceShipToMainCamera();

        // Update does nothing until this flag is set, which also ensures enemyHeli has been
        // assigned before Update uses it.
        isPlaying = true;

        totalPrefabsCost = 0;
        // Example: units costing 100, 100 and 250 give totalPrefabsCost 450.
        foreach(BaseControl.Units u in units)
        {
            int cost = BaseControl.UnitsCost[u];
            totalPrefabsCost += cost;
        }

        // Team 2 is the enemy heli's team: its spawn places the heli, and UpdateState skips team-2
        // entities as targets.
        Spawn spawn = SceneManagement.GetInstance().GetTeamByTeamID(2).GetARandomSpawn();
        GameObject enemyHeliObject = Instantiate(enemyHeliPrefab, spawn.transform.position, spawn.transform.rotation);
        // Spawning through NetworkServer makes the heli exist on clients as well; the settings
        // below are applied on the server's instance.
        NetworkServer.Spawn(enemyHeliObject);

        Debug.Log("Spawning " + enemyHeliObject.name);

        enemyHeli = enemyHeliObject.GetComponent<HelicopterController>();
        enemyHeli.shouldRespawn = true;
        enemyHeli.maxSpeed = enemyHeliSpeed;

        npc_HeliController controller = enemyHeli.GetComponent<npc_HeliController>();
        controller.timeBetweenShots = enemyHeliTimeBetweenShots;

        myBaseControl.isPlaying = true;
        theirBaseControl.isPlaying = true;

        EntityStats stats = EntityStats.Get(enemyHeli.gameObject);
        // Sets both current and maximum HP so the heli starts at full health.
        stats.hp = stats.maxHP = enemyHeliHP;
    }

    private void UpdateState(HelicopterController playerHeli, npc_HeliController npch)
    {
        // Gathered once per evaluation and shared by both the nuke-truck scan and the
        // ground-target scan.
        EntityStats[] entities = FindObjectsOfType(typeof(EntityStats)) as EntityStats[];

        // This is the default engage distance for each evaluation; the healing branch lowers it to
        // 6 while the heli heads to the hint.
        npch.inRangeOfEnemyDistance = 12;

        // Top priority, when the hint exists, is a non-team-2 nuke truck whose x lies past the
        // hint's x. If several qualify, the one with the largest x wins: with a hint at 30 and
        // trucks at 40 and 55, the truck at 55 is chosen.
        if (nukeTruckPanicHint != null)
        {
            GameObject nukeTruck = null;
            foreach (EntityStats entity in entities)
            {
                if (entity.team == 2)
                {
                    continue;
                }

                if (entity.GetComponent<npc_NukeTruckController>() == null)
                {
                    continue;
                }

                if (entity.transform.position.x > nukeTruckPanicHint.transform.position.x)
                {
                    if (nukeTruck == null || entity.transform.position.x > nukeTruck.transform.position.x)
                    {
                        nukeTruck = entity.gameObject;
                    }
                }
            }

            if (nukeTruck != null)
            {
                // Chasing the truck locks the decision for 5 seconds and fires four times as
                // often, e.g. 0.8 becomes 0.2 seconds. Returning here skips the healing check
                // entirely.
                timeUntilNextStateChange = Time.time + 5;
                npch.AttackTarget(nukeTruck);
                npch.timeBetweenShots = enemyHeliTimeBetweenShots / 4;
                return;
            }
        }
        {
            // ** FIRST PRIORITY: IF LOW ON HEALTH GO TO THE HEALING THING AND DON'T SHOOT AT ANYTHING
            EntityStats stats = EntityStats.Get(npch.gameObject);
            // The second condition provides the hysteresis: once enemyWantsToHeal is set, it stays
            // set until hp reaches healUntilAboveHP.
            if (stats.hp < runToHealBelowHP || (enemyWantsToHeal && stats.hp < healUntilAboveHP))
            {
                enemyWantsToHeal = true;

                // Without a healing hint the flag is still tracked, but no move is ordered and the
                // timer is not extended, so the normal targeting below can still run.
                if (healingTransformHint != null)
                {
                    npch.GoToTarget(healingTransformHint);
                    npch.inRangeOfEnemyDistance = 6f;
                    timeUntilNextStateChange = Time.time + 5;
                }
            }
            else
            {
                enemyWantsToHeal = false;
            }

            // Healing pushes this time 5 seconds ahead, so this return keeps the heli at the
            // healing spot instead of picking a new target.
            if (Time.time < timeUntilNextStateChange)
            {
                return;
            }

            // ** SECOND PRIORITY: KEEP GOING AFTER THE PLAYER
            // ** THE THIRD THING IS THAT WE SELECT GROUND TARGETS TO ATTACK - DON'T PICK DYNAMICPROPS
            npch.enemyLostDistance = 100000;

            // Integer Random.Range excludes its upper bound, so this yields 0 or 1.
            int randomStateToPickRightNow = Random.Range(0, 2);

            if (randomStateToPickRightNow == 0) // ALWAYS ATTACK PLAYER
            {
                Debug.Log("ATTACKING PLAYER");
                npch.AttackTarget(playerHeli.gameObject);
                npch.timeBetweenShots = enemyHeliTimeBetweenShots;
                // The player stays the target for 10 seconds at the normal fire rate.
                timeUntilNextStateChange = Time.time + 10;
            }
            else if (randomStateToPickRightNow == 1) // ALWAYS ATTACK NONPLAYER, NONPROP, NONHELI AND NONENEMY
            {
                Debug.Log("ATTACKING GROUND UNITS");
                GameObject nextTarget = null;

                // Picks the entity with the largest x among those that are not on team 2, not a
                // helicopter and not a DynamicProp.
                foreach (EntityStats entity in entities)
                {
                    if (entity.team == 2)
                    {
                        continue;
                    }

                    if (entity.GetComponent<HelicopterController>() != null)
                    {
                        continue;
                    }

                    if (entity.GetComponent<DynamicProp>() != null)
                    {
                        continue;
                    }

                    if (nextTarget == null || entity.transform.position.x > nextTarget.transform.position.x)
                    {
                        nextTarget = entity.gameObject;
                    }
                }

                if (nextTarget != null)
                {
                    npch.AttackTarget(nextTarget);
                    npch.timeBetweenShots = enemyHeliTimeBetweenShots / 4;
                    timeUntilNextStateChange = Time.time + 10;
                }
                else
                {
                    // With no ground target, the timer is set to now, so the next evaluation, one
                    // updateHeliPeriod later, chooses again.
                    timeUntilNextStateChange = Time.time; // Force-reevaluate, player only
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // All AI decisions and unit orders run only on the server.
        if (!isServer)
        {
            return;
        }

        if (!isPlaying)
        {
            return;
        }

        HelicopterController playerHeli = SceneManagement.GetInstance().localPlayer;
        npc_HeliController npch = enemyHeli.GetComponent<npc_HeliController>();

        // ** SHOULD "UPDATE THE HELICOPTER"
        if (!enemyHeli.isDead && playerHeli != null)
        {
            // This is a throttle: with updateHeliPeriod 1, UpdateState runs at most once per
            // second, and never while the enemy heli is dead or there is no local player.
            if (Time.time - lastTimeUpdateHeli >= updateHeliPeriod)
            {
                lastTimeUpdateHeli = Time.time;
                UpdateState(playerHeli, npch);
            }
        }

        // ** HANDLE RESPAWNING WHEN LOW

        if (theirBaseControl.lives == 0 && enemyHeli.isDead)
        {
            // While the enemy base has no lives and its heli is dead, a replacement is ordered
            // whenever credits strictly exceed the helicopter cost; the check repeats every frame.
            if (theirBaseControl.credits > BaseControl.UnitsCost[BaseControl.Units.Helicopter])
            {
                theirBaseControl.CmdOrderObject(BaseControl.Units.Helicopter);
            }
        }

        // A parade needs credits strictly above the summed unit cost, an inactive force field and
        // minTimeBetweenParades since the last parade. With 10 seconds and a last parade at 30,
        // the next can start after 40.
        if (theirBaseControl.credits > totalPrefabsCost && forceField.activeSelf == false && Time.time > (minTimeBetweenParades + timeSinceLastParade))
        {
            // The time is recorded before ordering, which restarts the spacing window.
            timeSinceLastParade = Time.time;
            foreach(BaseControl.Units u in units)
            {
                theirBaseControl.CmdOrderObject(u);
            }
        }
    }

    void GamePlayManagement_OnLose()
    {
        DialogManager.GetInstance().PlayFromBeginning("onLose", false);
    }
}
