/*
 * Drives three boss controllers through their scripted fights in the headless engine host. Each
 * test builds the boss object by hand, with only the children, prefabs and launchers its
 * controller reads, and then activates it. It then advances time with EngineHost.Step, RunFor and
 * RunUntil and asserts on animation states, the camera's follow target, hit points and death
 * listeners. Hits are delivered by sending OnCollisionEnter or OnTriggerEnter messages directly,
 * with no physics step, so the assertions depend on the order of waking, hits and timed waits.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using EZCameraShake;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class BossTests : NpcTest {
	/// <summary>
	/// Builds a rocket prefab with a rigidbody, a box collider and a 60 s lifetime, which outlasts
	/// the roughly 35 s the crawler test can wait in total. A grabbable rocket also gets speed 0
	/// and a TractorBeamGrabbable. That component is how the crawler test tells the launchers' big
	/// rockets (grabbable) from the rockets the crawler fires itself (not grabbable).
	/// </summary>
	static GameObject RocketPrefab(string name, bool grabbable) {
		return Prefab(name, go => {
			go.AddComponent<Rigidbody>();
			go.AddComponent<BoxCollider>();
			Rocket rocket = go.AddComponent<Rocket>();
			rocket.timeToLive = 60f;
			if (grabbable) {
				rocket.speed = 0f;
				go.AddComponent<TractorBeamGrabbable>();
			}
		});
	}

	// J46: the alien crawler wakes (camera on its hint), walks to its right bound firing big
	// rockets from alternating launchers, turns, fires rockets; three grabbable rockets thrown into
	// it kill it: Dying, made kinematic, the explosion at its head after 1 s, OnDeath after 4 s.
	[Fact]
	public void AlienCrawler_WakesPatrolsFiresAndDiesOfThreeThrownRockets() {
		Scene();
		HelicopterController player = Heli<HelicopterController>("Player", 1);
		Join(player.gameObject);
		// The crawler stays inactive until SetActive(true) further down, so its controller starts
		// up only after every field and child below is in place.
		GameObject crawlerObject = BootScenes.Make("Xenogiger", null, false);
		crawlerObject.transform.rotation = Quaternion.Euler(0, 90, 0);
		crawlerObject.AddComponent<Rigidbody>();
		// Kept in a local because the Collision built later names this collider as the thing the
		// rockets hit.
		MeshCollider crawlerCollider = crawlerObject.AddComponent<MeshCollider>();
		crawlerObject.AddComponent<EntityStats>().team = 2;
		OnMiniMap(crawlerObject);
		GameObject body = BootScenes.Make("Body", crawlerObject.transform);
		Animation animation = body.AddComponent<Animation>();
		// The hint and the rocket start point are never assigned to a field, so the controller
		// must reach them through these names under Body and its head bone.
		GameObject hint = BootScenes.Make("Camera Target Hint", body.transform);
		GameObject head = BootScenes.Make("Head Bone", body.transform);
		BootScenes.Make("Rocket Start Transform 1", head.transform);
		npc_AlienCrawlerController crawler = crawlerObject.AddComponent<npc_AlienCrawlerController>();
		crawler.headBone = head;
		crawler.head = head.AddComponent<MeshRenderer>();
		crawler.leftBound = BootScenes.Make("Left Bound").transform;
		crawler.leftBound.position = new Vector3(-10, 0, 0);
		crawler.rightBound = BootScenes.Make("Right Bound").transform;
		crawler.rightBound.position = new Vector3(10, 0, 0);
		crawler.rotateSpeed = 80f;
		crawler.titleCard = BootScenes.Add<TMPro.TextMeshProUGUI>("Title Card", null);
		crawler.smokeParticles = Particles("Smoke", crawlerObject.transform);
		crawler.rocketPrefab = RocketPrefab("Rocket", false);
		crawler.explosionPrefab = Prefab("Explosion");
		GameObject bigRocket = RocketPrefab("Big Rocket", true);
		// Both launchers spawn the grabbable big rocket, at x -5 and x +5. The later check for a
		// grabbable at x < 0 therefore shows that the left launcher fired as well as the right
		// one.
		crawler.leftRocketSpawn = Launcher<NPCSpawn>("Left Launcher", new Vector3(-5, 10, 0));
		crawler.rightRocketSpawn = Launcher<NPCSpawn>("Right Launcher", new Vector3(5, 10, 0));
		crawler.leftRocketSpawn.prefabToSpawn = crawler.rightRocketSpawn.prefabToSpawn = bigRocket;
		crawler.leftRocketMover = crawler.leftRocketSpawn.gameObject.AddComponent<Mover>();
		crawler.rightRocketMover = crawler.rightRocketSpawn.gameObject.AddComponent<Mover>();
		crawler.leftRocketMover.waypoints = new[] { crawler.leftRocketSpawn.transform };
		crawler.rightRocketMover.waypoints = new[] { crawler.rightRocketSpawn.transform };
		// Set only by the OnDeath listener, so the test can show that the event is delayed and not
		// raised when the crawler starts dying.
		bool died = false;
		crawler.OnDeath.AddListener(() => died = true);
		crawlerObject.SetActive(true);
		// Fetched once so the same follow component can be checked as the camera moves to the hint
		// and back to the player.
		SimpleFollow follow = SceneManagement.GetInstance().GetMainCameraSimpleFollow();

		crawler.WakeUp();
		// Half a second after WakeUp the camera must be on the hint. By the time the crawler
		// switches to GoToPosition2, within 6 s, the camera must be back on the player, with the
		// title card hidden and the Walk clip playing.
		EngineHost.RunFor(0.5f);
		Assert.Same(hint, follow.objectToFollow);
		Assert.True(EngineHost.RunUntil(() => crawler.behaviorMode == npc_AlienCrawlerController.BehaviorMode.GoToPosition2, 6f));
		Assert.Same(player.gameObject, follow.objectToFollow);
		Assert.False(crawler.titleCard.gameObject.activeSelf);
		Assert.Equal("Walk", animation.currentStateName);
		Assert.True(EngineHost.RunUntil(() => crawler.behaviorMode == npc_AlienCrawlerController.BehaviorMode.FireAtPosition2, 6f));
		// An x beyond 10 shows that the crawler walked past its right bound before it began
		// firing.
		Assert.True(crawlerObject.transform.position.x > 10f);
		EngineHost.RunFor(0.5f);
		Assert.InRange(head.transform.localEulerAngles.z, 0f, 1.6f); // turns towards 1.5 at the start of a firing phase
		// A rocket without TractorBeamGrabbable is one the crawler fired itself; the first must
		// appear within 2 s. Meanwhile the launchers' big rockets must build up to at least three
		// within 20 s.
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectsOfType<Rocket>().Count(r => !r.GetComponent<TractorBeamGrabbable>()) > 0, 2f));
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectsOfType<TractorBeamGrabbable>().Length >= 3, 20f));
		Assert.Contains(Object.FindObjectsOfType<TractorBeamGrabbable>(), g => g.transform.position.x < 0);

		// One Collision built from the crawler's MeshCollider is sent to every rocket's
		// OnCollisionEnter, so each hit lands at once without a physics step.
		Collision intoCrawler = new Collision(crawlerCollider, Vector3.zero, Vector3.left, Vector3.zero);
		Object.FindObjectsOfType<Rocket>().First(r => !r.GetComponent<TractorBeamGrabbable>()).SendMessage("OnCollisionEnter", intoCrawler);
		// After a rocket the crawler fired itself hits it, hp must still read 3. That is exactly
		// the number of thrown grabbable rockets sent next.
		Assert.Equal(3, crawler.hp);
		// Take(3) matches the 3 hp left; the wait above guarantees at least three grabbables
		// exist.
		foreach (TractorBeamGrabbable thrown in Object.FindObjectsOfType<TractorBeamGrabbable>().Take(3)) {
			thrown.SendMessage("OnCollisionEnter", intoCrawler);
		}
		Assert.Equal(npc_AlienCrawlerController.BehaviorMode.Dying, crawler.behaviorMode);
		// Death takes effect on the third hit: the crawler reports dead and its rigidbody turns
		// kinematic before any time passes.
		Assert.True(crawler.isDead() && crawlerObject.GetComponent<Rigidbody>().isKinematic);
		// Waiting 1.1 s clears the 1 s explosion delay. At that point OnDeath must not have fired
		// yet; it fires only after a further 3 s, past the 4 s mark.
		EngineHost.RunFor(1.1f);
		Assert.NotNull(GameObject.Find("Explosion(Clone)"));
		Assert.False(died);
		EngineHost.RunFor(3f);
		Assert.True(died);
	}

	// J47: the cave boss sleeps, wakes (title, camera on its hint) and spins; lava rocks it touches
	// explode and take a life each (the second exposes the heart); touching the player pushes it,
	// sets it on fire and does 50; the heart's death places the finity stone rig, plays the stone
	// cutscene after 1 s, when the camera goes back to the player, and OnDeathServer after 3 s.
	[Fact]
	public void CaveBoss_WakesTakesLavaRocksHurtsThePlayerAndDiesIntoTheStoneCutscene() {
		Scene("COIILevel4Script");
		HelicopterController player = Heli<HelicopterController>("Player", 1);
		// The player starts at x -20, left of the boss at x 0, so the boss's push is expected to
		// drive externalVelocity.x below -50.
		player.gameObject.AddComponent<PushableWithWeaponary>();
		player.transform.position = new Vector3(-20, 10, 0);
		EntityStats playerStats = player.GetComponent<EntityStats>();
		// 200 hp leaves room for the 50 the boss's touch deals (200 → 150) and for the burning
		// after it.
		playerStats.maxHP = 200;
		playerStats.hp = 200;
		Join(player.gameObject);

		GameObject bossObject = BootScenes.Make("Cave Boss", null, false);
		bossObject.AddComponent<NetworkIdentity>();
		bossObject.AddComponent<Rigidbody>();
		bossObject.AddComponent<EntityStats>().team = 2;
		bossObject.AddComponent<HelicopterController>();
		bossObject.AddComponent<HelicopterNavigator>();
		bossObject.AddComponent<ColliderDetection>();
		GameObject body = BootScenes.Make("Body", bossObject.transform);
		// This collider is a trigger while the boss sleeps and solid once it is awake; the test
		// checks both states.
		BoxCollider bodyCollider = body.AddComponent<BoxCollider>();
		// The wind controllers, the hint and the mesh are not assigned to fields, so the
		// controller finds them under Body.
		BootScenes.Add<WindController>("Wind", body.transform);
		BootScenes.Add<WindController>("Wind 2", body.transform);
		GameObject hint = BootScenes.Make("Camera Target Hint", body.transform);
		GameObject mesh = BootScenes.Make("Mesh", body.transform);
		Animation animation = mesh.AddComponent<Animation>();
		mesh.AddComponent<HelicopterBody>();
		npc_CaveBossController boss = bossObject.AddComponent<npc_CaveBossController>();
		boss.startingTransform = BootScenes.Make("Start").transform;
		boss.startingTransform.position = new Vector3(0, 10, 0);
		// Both positions share the start transform, so every move the boss makes targets (0, 10,
		// 0).
		boss.position1 = boss.position2 = boss.startingTransform;
		boss.wakingUpPosition = BootScenes.Make("Waking Up Position");
		boss.heart = BootScenes.Make("Heart", body.transform);
		// A non-zero z of 3 makes the later check meaningful: the stone rig must take the heart's
		// x and y but z 0.
		boss.heart.transform.position = new Vector3(1, 12, 3);
		boss.trailParticles = new[] { Particles("Trail", body.transform) };
		boss.titleCard = BootScenes.Add<TMPro.TextMeshProUGUI>("Title Card", null);
		boss.explosionPrefab = Prefab("Explosion");
		boss.finityStone = BootScenes.Make("Finity Stone", null, false).AddComponent<FinityStone>();
		boss.finityStoneRig = BootScenes.Make("Finity Stone Rig");
		bool died = false;
		boss.OnDeathServer.AddListener(() => died = true);
		bossObject.SetActive(true);
		// One step is enough for the sleeping setup: the Asleep clip plays, the body collider is a
		// trigger and the stone rig is hidden.
		EngineHost.Step();
		Assert.Equal("Asleep", animation.currentStateName);
		Assert.True(bodyCollider.isTrigger && !boss.finityStoneRig.activeSelf);

		boss.WakeMeUp();
		// Waking can take up to 12 s before the Attack_4_start clip begins; from then on the body
		// is solid.
		Assert.True(EngineHost.RunUntil(() => animation.currentStateName == "Attack_4_start", 12f));
		Assert.False(bodyCollider.isTrigger);
		// Each lava rock is destroyed by the next step, which Unity's == null check detects, and
		// plays Damage_2. The heart stays hidden after the first rock and shows after the second,
		// and each rock leaves one explosion clone, two in all.
		for (int i = 0; i < 2; i++) {
			GameObject rock = BootScenes.Make("Lava Rock");
			rock.AddComponent<LavaRock>();
			rock.AddComponent<EntityStats>();
			bossObject.SendMessage("OnTriggerEnter", rock.AddComponent<BoxCollider>());
			EngineHost.Step();
			Assert.True(rock == null);
			Assert.Equal("Damage_2", animation.currentStateName);
			Assert.Equal(i == 1, boss.heart.activeSelf);
		}
		Assert.Equal(2, Object.FindObjectsOfType<GameObject>().Count(go => go.name == "Explosion(Clone)"));

		// A single trigger from the player's own collider takes exactly 50 (200 → 150), pushes the
		// player and plays the hit sound. Half a second later hp has dropped further from the
		// fire.
		bossObject.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		EngineHost.Step();
		Assert.Equal(150f, playerStats.hp);
		Assert.True(player.GetComponent<HelicopterController>().externalVelocity.x < -50f, "pushed");
		Assert.Contains("Cave Boss/Helicopter Hit", MasterAudio.played);
		EngineHost.RunFor(0.5f);
		Assert.True(playerStats.hp < 150f, "burning");

		// Read before HeartHealthExhausted, which hides the heart.
		Vector3 heartAt = boss.heart.transform.position;
		boss.HeartHealthExhausted();
		Assert.True(boss.finityStoneRig.activeSelf && !boss.heart.activeSelf);
		// With the heart at (1, 12, 3), the rig must end up at (1, 12, 0).
		Assert.Equal(new Vector3(heartAt.x, heartAt.y, 0), boss.finityStoneRig.transform.position);
		// After 1.1 s the stone cutscene has been logged, the stone shown and a dialog UI opened.
		// OnDeathServer fires only after a further 2 s, the 3 s mark, and by then the camera
		// follows the player again.
		EngineHost.RunFor(1.1f);
		Assert.True(Logged("Finity stone cutscene") && boss.finityStone.gameObject.activeSelf);
		DialogManager dialog = DialogManager.GetInstance();
		Assert.True(dialog.fullDialogUI.gameObject.activeSelf || dialog.quickDialogUI.gameObject.activeSelf);
		Assert.False(died);
		EngineHost.RunFor(2f);
		Assert.True(died);
		Assert.Same(player.gameObject, SceneManagement.GetInstance().GetMainCameraSimpleFollow().objectToFollow);
	}

	// J48: Dr Gort grows, raises his control panels, summons baddies 15 units from the player
	// (antennas glow, ear beams flash) up to 5 living, cannot summon once every panel is destroyed;
	// his ear beams tie Dr Grag's energy ball to his antennas until hidden; walking his waypoints
	// stops at 4 with "win" and at 7 tells the level that phase 3 begins.
	[Fact]
	public void GiantEngineer_GrowsSummonsWithinLimitsAndStopsAtTheWinWaypoint() {
		Scene("VulcantLevel4Script");
		GameObject gamePlay = BootScenes.Make("GamePlayManagement", null, false);
		VulcantLevel4Management level = gamePlay.AddComponent<VulcantLevel4Management>();
		level.enabled = false; // the level's own opening is not under test
		level.titleCard = BootScenes.Add<TMPro.TextMeshProUGUI>("Title Card", null);
		// Starts inactive; its activation is how the test sees the level enter phase 3.
		level.behindCameraWall = BootScenes.Make("Behind Camera Wall", null, false);
		level.giantFans = new Mover[0];
		level.giantShrinkerGrower = BootScenes.Make("Shrinker Grower", null, false).AddComponent<Mover>();
		gamePlay.SetActive(true);
		HelicopterController player = Heli<HelicopterController>("Player", 1);
		Join(player.gameObject);
		GameObject baddie = Prefab("Baddie", go => {
			go.AddComponent<Rigidbody>();
			go.AddComponent<EntityStats>().team = 2;
			go.AddComponent<HelicopterController>().shouldRespawn = false;
		});

		GameObject gortObject = BootScenes.Make("Dr Gort", null, false);
		Mover mover = gortObject.AddComponent<Mover>();
		// With speed 100 and waypoints at x 100, 110 … 170, each leg takes 0.1 s, well inside the
		// 5 s waits. Waypoint 4 is at x 140 and waypoint 7 at x 170.
		mover.speed = 100f;
		mover.waypoints = Enumerable.Range(0, 8).Select(i => BootScenes.Make("Waypoint " + i).transform).ToArray();
		for (int i = 0; i < 8; i++) {
			mover.waypoints[i].position = new Vector3(100 + 10 * i, 0, 0);
		}
		Animator animator = BootScenes.Make("Body", gortObject.transform).AddComponent<Animator>();
		npc_GiantEngineerController gort = gortObject.AddComponent<npc_GiantEngineerController>();
		gort.antennaGlowies = new[] { BootScenes.Make("Glow L", gortObject.transform), BootScenes.Make("Glow R", gortObject.transform) };
		gort.controlPanels = new[] { Entity("Panel 1", 2, new Vector3(100, 20, 0)), Entity("Panel 2", 2, new Vector3(110, 20, 0)) };
		gort.earBeams = new LineRenderer[2];
		for (int i = 0; i < 2; i++) {
			gort.earBeams[i] = BootScenes.Add<LineRenderer>("Ear Beam " + i, gortObject.transform);
			// Each ear beam tracks two transforms; slot 1 is where the energy ball is later
			// expected.
			gort.earBeams[i].gameObject.AddComponent<LineRendererUpdateLinePosition>().transformsToTrack = new Transform[2];
		}
		gort.spawner = Launcher<NPCSpawn>("Spawner", Vector3.zero);
		gort.spawnParticlesPrefab = Prefab("Spawn Particles");
		gort.evilDrGragEnergyBallPrefab = Prefab("Energy Ball");
		gortObject.SetActive(true);
		EngineHost.Step();
		// Before Grow, the glows, control panels and ear beams are all hidden.
		Assert.False(gort.antennaGlowies[0].activeSelf || gort.controlPanels[0].gameObject.activeSelf || gort.earBeams[0].gameObject.activeSelf);

		gort.Grow();
		Assert.Equal("Grow", animator.currentStateName);
		gort.SpawnControlPanelsAppear();
		Assert.True(gort.controlPanels.All(p => p.gameObject.activeSelf));
		Assert.True(gort.Summon(baddie));
		Assert.Equal("Summon", animator.currentStateName);
		Assert.True(gort.antennaGlowies[0].activeSelf);
		// 1.05 s after Summon, a baddie must exist 15 units from the player (to three decimal
		// places) with ear beam 1 lit. By 1.35 s the beam and the antenna glow are off again.
		EngineHost.RunFor(1.05f);
		GameObject first = GameObject.Find("Baddie(Clone)");
		Assert.Equal(15f, Vector3.Distance(first.transform.position, player.transform.position), 3);
		Assert.True(gort.earBeams[1].gameObject.activeSelf);
		EngineHost.RunFor(0.3f);
		Assert.False(gort.earBeams[1].gameObject.activeSelf || gort.antennaGlowies[0].activeSelf);
		// With the first summon this makes seven attempts, and each returns true. Yet only five
		// baddies are alive and counted, so Summon reports success even when the cap of five stops
		// the spawn.
		for (int i = 0; i < 6; i++) {
			Assert.True(gort.Summon(baddie));
			EngineHost.RunFor(1.3f);
		}
		Assert.Equal(5, gort.GetNumberOfActiveBaddies());
		Assert.Equal(5, gort.countOfSpawnedBaddies);
		gort.DestroyAllSpawnedBaddies();
		Assert.Equal(0, gort.GetNumberOfActiveBaddies());
		// One notification per panel leaves none standing. Summon then returns false and plays
		// Hurt instead.
		gort.NotifyControlPanelDestroyed();
		gort.NotifyControlPanelDestroyed();
		Assert.False(gort.Summon(baddie));
		Assert.Equal("Hurt", animator.currentStateName);

		gort.SpawnEvilDrGragEnergyBall();
		GameObject ball = GameObject.Find("Energy Ball(Clone)");
		// The ball goes into tracking slot 1 of ear beam 1. Hiding it destroys it by the next step
		// and switches that beam and glow off.
		Assert.Same(ball.transform, gort.earBeams[1].GetComponent<LineRendererUpdateLinePosition>().transformsToTrack[1]);
		Assert.True(gort.earBeams[1].gameObject.activeSelf && gort.antennaGlowies[1].activeSelf);
		gort.HideEvilDrGragEnergyBall();
		EngineHost.Step();
		Assert.True(ball == null && !gort.earBeams[1].gameObject.activeSelf && !gort.antennaGlowies[1].activeSelf);

		mover.keepGoing = true;
		// With keepGoing set, Gort walks on until the win clip plays. A further second still finds
		// him exactly at waypoint 4 (x 140), so the walk stopped there.
		Assert.True(EngineHost.RunUntil(() => animator.currentStateName == "win", 5f));
		EngineHost.RunFor(1f);
		Assert.Equal(mover.waypoints[4].position, gortObject.transform.position);
		mover.keepGoing = true;
		// Sent on from waypoint 5, he must arrive at waypoint 7 (x 170). There the level raises
		// the camera wall and posts the fans line in the quick dialog.
		mover.GoToWaypoint(5);
		Assert.True(EngineHost.RunUntil(() => level.behindCameraWall.activeSelf, 5f));
		Assert.Equal(mover.waypoints[7].position, gortObject.transform.position);
		Assert.Equal("Use the giant fans!", DialogManager.GetInstance().quickDialogUI.dialogText.text);
	}
}
