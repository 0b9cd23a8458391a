/*
 * Runs a networked level that opens with dialog and then pits the local player against a
 * server-controlled enemy helicopter and enemy base. Start shows the spaceship camera, plays the
 * first conversation, pauses both bases and hides the tutorial arrows. The dialog callbacks then
 * step through the arrow highlights and conversations until StartGame spawns the enemy helicopter
 * and unpauses the bases. After that, Update runs only on the server: every updateHeliPeriod
 * seconds it calls UpdateState to retarget the helicopter, and it spends enemy credits. enemyHeli,
 * timeUntilNextStateChange and enemyWantsToHeal carry state between these calls, so StartGame must
 * run before Update does any work.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.Networking;
using System;
using DarkTonic.MasterAudio;
using TMPro;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class EarthLevel3Controller : NetworkBehaviour {
    public BaseControl myBaseControl;
    public BaseControl theirBaseControl;
    public GameObject enemyHeliPrefab;
    HelicopterController enemyHeli;
	/// <summary>
	/// Every entry is ordered together once the enemy's credits exceed the summed cost; a unit
	/// listed twice is counted and ordered twice.
	/// </summary>
	public BaseControl.Units[] units;
	int totalPrefabsCost;
    public float updateHeliPeriod = 1f;
    public float timeToRespawn = 5f;
    public float enemyHeliSpeed = 20f;
    public float enemyHeliTimeBetweenShots = .8f;
    public int enemyHeliHP = 150;
    float lastTimeUpdateHeli;

    public GameObject healingTransformHint;
    public GameObject nukeTruckPanicHint;

    /// <summary>
    /// With healUntilAboveHP this makes a band: healing starts below 75 HP and continues until HP
    /// reaches 125, so in between the previous choice holds.
    /// </summary>
    public int runToHealBelowHP = 75;
    public int healUntilAboveHP = 125;

    bool isPlaying = false;

    public Color buttonColor;

    public Button bigSkip;

    public UIMover creditsArrow;
    public UIMover trooperArrow;
    public UIMover tankArrow;
    public UIMover nukeyTruckArrow;
    public UIMover livesArrow;

    /// <summary>
    /// Read by OnSpaceShipConversationFinished to choose between starting the game at once and
    /// playing the surface conversation.
    /// </summary>
    bool bigSkipTapped;

    void Awake()
    {
    }


    // Use this for initialization
    void Start () {

        SceneManagement.GetInstance().ShowCamera(SpaceShipController.GetInstance().camera);

        DialogManager.GetInstance().PlayFromBeginning("initialConversation", false);
        myBaseControl.isPlaying = false;
        theirBaseControl.isPlaying = false;

        bigSkip.gameObject.SetActive(true);

        creditsArrow.gameObject.SetActive(false);
        trooperArrow.gameObject.SetActive(false);
        tankArrow.gameObject.SetActive(false);
        nukeyTruckArrow.gameObject.SetActive(false);
        livesArrow.gameObject.SetActive(false);

    }

    public void OnBigSkipTapped()
    {
        bigSkipTapped = true;
        bigSkip.gameObject.SetActive(false);
        SceneManagement.GetInstance().TransitionFromSpaceShipToMainCamera();
        DialogManager.GetInstance().OnEndDialog();
    }

    public void OnSpaceShipConversationFinished()
    {
        bigSkip.gameObject.SetActive(false);
        SceneManagement.GetInstance().TransitionFromSpaceShipToMainCamera();

		StandardHeliControlHUDController.GetInstance().SetButtonColor(buttonColor);

        // When skipped, the surface dialog and the arrow tour are bypassed and play starts
        // immediately.
        if (bigSkipTapped)
        {
            StartGame();
        }
        else
        {
            StartCoroutine(_OnSpaceShipConversationFinished());
        }


	}

    IEnumerator _OnSpaceShipConversationFinished()
    {
        // The flag is checked before the 0.2 second wait, not after it.
        if (!bigSkipTapped)
        {
            yield return new WaitForSeconds(0.2f);
            DialogManager.GetInstance().PlayFromBeginning("surfaceConversation1", false);
        }
    }

    /// <summary>
    /// Each Highlight method hides the previous arrow and shows the next, so calling them in order
    /// keeps at most one arrow visible.
    /// </summary>
    public void HighlightCredits()
    {
        creditsArrow.gameObject.SetActive(true);
    }

    public void HighlightMegatrooper()
    {
        creditsArrow.gameObject.SetActive(false);
        trooperArrow.gameObject.SetActive(true);
    }

    public void HighlightTank()
    {
        trooperArrow.gameObject.SetActive(false);
        tankArrow.gameObject.SetActive(true);
    }

    public void HighlightNukeyTruck()
    {
        tankArrow.gameObject.SetActive(false);
        nukeyTruckArrow.gameObject.SetActive(true);
    }

    public void HighlightLives()
    {
        nukeyTruckArrow.gameObject.SetActive(false);
        livesArrow.gameObject.SetActive(true);

    }
    public void HighlightMysteryButton()
    {
        livesArrow.gameObject.SetActive(false);
    }

    public void OnSurfaceConversationFinished()
    {
        livesArrow.gameObject.SetActive(false);
        DialogManager.GetInstance().PlayFromBeginning("surfaceConversation2", false);

    }

    public void OnInitialConversationFinished()
    {

        StartGame();


    }

	/// <summary>
	/// UNet's Server attribute keeps clients from running the body, so the helicopter is created
	/// and tracked only on the server.
	/// </summary>
	[Server]
    public void StartGame()
    {
        isPlaying = true;


		// Reset before summing, so a second call does not double the total; with two entries
		// costing 50 each, totalPrefabsCost becomes 100.
		totalPrefabsCost = 0;
		foreach (BaseControl.Units unit in units)
		{
			int cost = BaseControl.UnitsCost[unit];
			totalPrefabsCost += cost;
		}


    	// Team ID 2 is the side UpdateState never targets, so the spawned helicopter fights for
    	// that team.
    	Spawn enemyHeliSpawnPoint = SceneManagement.GetInstance().GetTeamByTeamID(2).GetARandomSpawn();
        GameObject theirHeliObject = Instantiate(enemyHeliPrefab, enemyHeliSpawnPoint.transform.position, enemyHeliSpawnPoint.transform.rotation);
        NetworkServer.Spawn(theirHeliObject);

        Debug.Log("Spawning " + theirHeliObject.name);

        enemyHeli = theirHeliObject.GetComponent<HelicopterController>();
        enemyHeli.shouldRespawn = true;
        enemyHeli.maxSpeed = enemyHeliSpeed;


        npc_HeliController npch = enemyHeli.GetComponent<npc_HeliController>();
        npch.timeBetweenShots = enemyHeliTimeBetweenShots;

        EntityStats theirHeliStats = EntityStats.Get(enemyHeli.gameObject);
        // hp and maxHP both get enemyHeliHP, so the enemy helicopter starts at full health.
        theirHeliStats.hp = theirHeliStats.maxHP = enemyHeliHP;
        myBaseControl.isPlaying = true;
        theirBaseControl.isPlaying = true;

    }

    float timeUntilNextStateChange = 0;
    bool enemyWantsToHeal;

    /// <summary>
    /// Priorities, highest first: chase a nuke truck past the panic hint, retreat to heal, keep the
    /// current order until its timer ends, then attack either the player or the leading ground unit
    /// with equal odds.
    /// </summary>
    void UpdateState(HelicopterController playerHeli, npc_HeliController npch)
    {
        EntityStats[] allSoldiers = FindObjectsOfType(typeof(EntityStats)) as EntityStats[];

        // Reset on every call; only the healing branch lowers it to 6.
        npch.inRangeOfEnemyDistance = 12;

        //Silly Level designer has not placed nuke panic hint yet.
        if (nukeTruckPanicHint != null)
        {
            GameObject nukeyTarget = null;
            foreach(EntityStats es in allSoldiers)
            {
                if (es.team == 2){continue;}
                if(es.GetComponent<npc_NukeTruckController>() == null){continue;}

                // Picks the truck farthest along +x beyond the hint; with the hint at x=20 and
                // trucks at 30 and 45, the truck at 45 is chosen.
                if(es.transform.position.x > nukeTruckPanicHint.transform.position.x)
                {
                    if ((nukeyTarget == null) || (es.transform.position.x > nukeyTarget.transform.position.x))
                    {
                        nukeyTarget = es.gameObject;
                    }
                }
            }
            if (nukeyTarget != null)
            {

                timeUntilNextStateChange = Time.time + 5;
                npch.AttackTarget(nukeyTarget);
                npch.timeBetweenShots = enemyHeliTimeBetweenShots / 4;
                // Returning here lets the nuke chase override healing and the timer, with shots
                // four times as frequent.
                return;
            }
        }

        EntityStats stats = EntityStats.Get(npch.gameObject);
        // Example: HP 70 sets the flag; a later call at HP 100 keeps healing because the flag is
        // set; at 125 the flag clears.
        if ((stats.hp < runToHealBelowHP) || (enemyWantsToHeal && stats.hp < healUntilAboveHP))
        {
            enemyWantsToHeal = true;
            // Without a healing hint the flag is still set, but no move is ordered and the timer
            // is left unchanged.
            if (healingTransformHint != null)
            {
                npch.GoToTarget(healingTransformHint);
                npch.inRangeOfEnemyDistance = 6;
                timeUntilNextStateChange = Time.time + 5;
            }
        }
        else
        {
            enemyWantsToHeal = false;
        }

        if (Time.time < timeUntilNextStateChange)
        {
            return;
        }
        npch.enemyLostDistance = 100000;



        // The integer overload excludes the upper bound, so the result is 0 or 1.
        int random = UnityEngine.Random.Range(0, 2);

        if (random == 0)
        {
            Debug.Log("ATTACKING PLAYER");
            npch.AttackTarget(playerHeli.gameObject);
            npch.timeBetweenShots = enemyHeliTimeBetweenShots;
            timeUntilNextStateChange = Time.time + 10;

        }
        else if (random == 1)
        {
            Debug.Log("ATTACKING GROUND UNITS");
            GameObject target = null;
            // Chooses the non-team-2 unit with the largest x, skipping helicopters and DynamicProp
            // objects.
            foreach(EntityStats es in allSoldiers)
            {
                if(es.team == 2){continue;}
                if (es.GetComponent<HelicopterController>() != null) { continue; }
                if (es.GetComponent<DynamicProp>() != null) { continue; }

                if(target == null)
                {
                    target = es.gameObject;
                }
                else if (es.transform.position.x > target.transform.position.x )
                {
                    target = es.gameObject;
                }
            }


            if(target != null)
            {
                npch.AttackTarget(target);
                npch.timeBetweenShots = enemyHeliTimeBetweenShots / 4;
                timeUntilNextStateChange = Time.time + 10;
            }
            else
            {
                // No target leaves the timer at the current time, so the next period rolls again.
                timeUntilNextStateChange = Time.time + 0;
            }


           
        }

    }

    // Update is called once per frame
    void Update () {

		if (!isServer) { return; }
        // This gate also guarantees StartGame has assigned enemyHeli before it is read below.
        if (!isPlaying) { return; }

        HelicopterController playerHeli = SceneManagement.GetInstance().localPlayer;
        npc_HeliController npch = enemyHeli.GetComponent<npc_HeliController>();

        if (!enemyHeli.isDead)
        {
            if ((playerHeli != null) && (Time.time - lastTimeUpdateHeli) >= updateHeliPeriod)
            {
                lastTimeUpdateHeli = Time.time;

                UpdateState(playerHeli, npch);

            }
        }

        //Respawn if Dead.
        if (theirBaseControl.lives == 0 && enemyHeli.isDead) 
        {
            if (theirBaseControl.credits > BaseControl.UnitsCost[BaseControl.Units.Helicopter])
            {
                theirBaseControl.CmdOrderObject(BaseControl.Units.Helicopter);
            }
        }

		// Strictly greater: with a total of 300, credits of 301 trigger an order of every listed
		// unit, repeated on each frame the condition holds.
		if( theirBaseControl.credits > totalPrefabsCost)
		{
			foreach(BaseControl.Units unit in units){
				theirBaseControl.CmdOrderObject(unit);
			}
		}

    }




}
