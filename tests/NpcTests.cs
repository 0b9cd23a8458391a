using System.Linq;
using DarkTonic.MasterAudio;
using EZCameraShake;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class NpcTests : GameTest {
	// A level as its scene holds it, run as a host: the main camera (followed, shakeable), Scene
	// Management with teams 1 and 2 (one spawn each), Game Play Management and the HUD. With a
	// script, the level is a catalogued campaign scene whose dialogs come from that script.
	static SceneManagement Scene(string script = null) {
		GameManagement gm = BootGame();
		if (script != null) {
			gm.singleplayerSceneInfos = gm.singleplayerSceneInfos.Append(new SceneInfo { sceneName = "Boss Level", scriptResourceName = script }).ToArray();
		}
		EngineHost.RegisterScene("Boss Level", () => { });
		UnityEngine.SceneManagement.SceneManager.LoadScene("Boss Level");
		EngineHost.Step();
		GameObject cameraObject = BootScenes.Make("Main Camera", null, false);
		cameraObject.tag = "MainCamera";
		Camera camera = cameraObject.AddComponent<Camera>();
		cameraObject.AddComponent<SimpleFollow>();
		cameraObject.AddComponent<CameraShaker>();
		cameraObject.SetActive(true);
		GameObject sceneObject = BootScenes.Make("Scene Management", null, false);
		SceneManagement scene = sceneObject.AddComponent<SceneManagement>();
		scene.mainCamera = camera;
		scene.teams.Add(Team(1, new Vector3(-20, 0, 0)));
		scene.teams.Add(Team(2, new Vector3(20, 10, 0)));
		sceneObject.AddComponent<GamePlayManagement>();
		sceneObject.SetActive(true);
		GameObject hud = BootScenes.Make("HUD", null, false);
		StandardHeliControlHUDController hudController = hud.AddComponent<StandardHeliControlHUDController>();
		hudController.timeText = BootScenes.Add<UnityEngine.UI.Text>("Time", hud.transform);
		hudController.leftScoreText = BootScenes.Add<UnityEngine.UI.Text>("Left Score", hud.transform);
		hudController.rightScoreText = BootScenes.Add<UnityEngine.UI.Text>("Right Score", hud.transform);
		hud.AddComponent<RectTransform>();
		hud.AddComponent<UIPainController>().painIndicator = Particles("Pain", hud.transform);
		hud.GetComponent<UIPainController>().painIndicator.gameObject.AddComponent<RectTransform>();
		hud.SetActive(true);
		NetworkServer.Listen(7777);
		ClientScene.ConnectLocalServer();
		EngineHost.Step();
		return scene;
	}

	// The host's local player joins with this (inactive, prefab-like) object.
	static void Join(GameObject player) {
		player.SetActive(true);
		NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], player, 0);
	}

	static Team Team(int id, Vector3 at) {
		GameObject spawnObject = BootScenes.Make("Spawn " + id, null, false);
		spawnObject.transform.position = at;
		Spawn spawn = spawnObject.AddComponent<Spawn>();
		spawn.colorGrade = spawnObject.AddComponent<ColorGrade>();
		spawnObject.SetActive(true);
		return new Team { teamID = id, checkpointNumberToSpawnGroup = new[] { new PlayerGroupSpawn { playerSpawns = new[] { spawn } } } };
	}

	// A helicopter as its prefab holds it (inactive): Rigidbody, collider, EntityStats of `team`,
	// a "Body" child with its HelicopterBody, and the controller T.
	static T Heli<T>(string name, int team) where T : HelicopterController {
		GameObject go = BootScenes.Make(name, null, false);
		go.AddComponent<NetworkIdentity>().localPlayerAuthority = true;
		go.AddComponent<Rigidbody>();
		go.AddComponent<BoxCollider>();
		go.AddComponent<EntityStats>().team = team;
		HelicopterBody body = BootScenes.Add<HelicopterBody>("Body", go.transform);
		body.hatTransform = BootScenes.Make("Hat", body.transform).transform;
		body.cigarTransform = BootScenes.Make("Cigar", body.transform).transform;
		return go.AddComponent<T>();
	}

	static EntityStats Entity(string name, int team, Vector3 at, float hp = 200f) {
		GameObject go = BootScenes.Make(name);
		go.transform.position = at;
		go.AddComponent<BoxCollider>();
		EntityStats stats = go.AddComponent<EntityStats>();
		stats.team = team;
		stats.maxHP = (int)hp;
		stats.hp = hp;
		return stats;
	}

	// The prefab's mini-map entity, one marker slot per team (no mini-map in these tests).
	static void OnMiniMap(GameObject go) {
		go.AddComponent<MiniMapEntity>().perTeamMiniMapEntryPrefab = new MiniMapEntry[3];
	}

	static GameObject Prefab(string name, System.Action<GameObject> fill = null) {
		GameObject go = BootScenes.Make(name, null, false);
		if (fill != null) {
			fill(go);
		}
		EngineHost.MakePrefab(go).SetActive(true);
		return go;
	}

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

	static T Launcher<T>(string name, Vector3 at) where T : Component {
		GameObject go = BootScenes.Make(name, null, false);
		go.transform.position = at;
		T component = go.AddComponent<T>();
		go.SetActive(true);
		return component;
	}

	static ParticleSystem Particles(string name, Transform parent) {
		return BootScenes.Add<ParticleSystem>(name, parent);
	}

	// J40: the Dinky Platypus flown by CF2 input: thrust, gravity, tilt, smoke and engine sound;
	// bounces that hurt (shielded: 100 to the enemy only; bare: 5 to itself, 10 to the enemy);
	// frozen and invulnerable once the game is over.
	[Fact]
	public void DinkyPlatypus_ThrustsBouncesAndFreezesAtGameOver() {
		Scene();
		DinkyPlatypusController dinky = Heli<DinkyPlatypusController>("Dinky Platypus", 1);
		dinky.thrustDirection = new Vector2(1, 1);
		dinky.smokeFrontLeft = Particles("Smoke FL", dinky.transform);
		dinky.smokeFrontRight = Particles("Smoke FR", dinky.transform);
		dinky.smokeBackLeft = Particles("Smoke BL", dinky.transform);
		dinky.smokeBackRight = Particles("Smoke BR", dinky.transform);
		dinky.shieldGO = BootScenes.Make("Shield", dinky.transform);
		dinky.hullCollisionParticlesPrefab = Prefab("Hull Sparks");
		dinky.shieldCollisionParticlesPrefab = Prefab("Shield Sparks");
		Join(dinky.gameObject);
		Rigidbody rigidbody = dinky.GetComponent<Rigidbody>();
		EntityStats stats = dinky.GetComponent<EntityStats>();
		EntityStats enemy = Entity("Enemy", 2, new Vector3(3, 0, 0));

		ControlFreak2.CF2Input.SetButton("JumpRightButton", true);
		EngineHost.RunFor(0.05f);
		Vector3 burst = rigidbody.velocity;
		Assert.True(burst.x > 10f && burst.y > 10f, "burst " + burst);
		Assert.True(dinky.smokeBackLeft.isPlaying);
		Assert.Contains(MasterAudio.played, p => p.EndsWith("Engine Loop"));
		Assert.True(Quaternion.Angle(dinky.helicopterBody.transform.rotation, Quaternion.Euler(0, 90, 0)) > 1f, "tilt");
		ControlFreak2.CF2Input.SetButton("JumpRightButton", false);
		EngineHost.RunFor(0.5f);
		Assert.True(rigidbody.velocity.y < burst.y - 4f, "gravity " + rigidbody.velocity);
		Assert.False(dinky.smokeBackLeft.isPlaying);

		Collision hit = new Collision(enemy.GetComponent<Collider>(), new Vector3(1, 0, 0), Vector3.left, Vector3.zero);
		dinky.SendMessage("OnCollisionEnter", hit);
		Assert.Equal(stats.maxHP - 5f, stats.hp);
		Assert.Equal(190f, enemy.hp);
		ControlFreak2.CF2Input.SetButton("ShieldButton", true);
		EngineHost.Step();
		Assert.True(dinky.shieldGO.activeSelf);
		dinky.SendMessage("OnCollisionEnter", hit);
		Assert.Equal(stats.maxHP - 5f, stats.hp);
		Assert.Equal(90f, enemy.hp);

		ControlFreak2.CF2Input.SetButton("ShieldButton", false);
		GamePlayManagement.GetInstance().OnGameOver(2, false);
		ControlFreak2.CF2Input.SetButton("JumpLeftButton", true);
		EngineHost.Step();
		Assert.Equal(Vector3.zero, rigidbody.velocity);
		Assert.True(stats.invulnerable && dinky.shieldGO.activeSelf);
	}

	// J46: the alien crawler wakes (camera on its hint), walks to its right bound firing big
	// rockets from alternating launchers, turns, fires rockets; three grabbable rockets thrown into
	// it kill it: Dying, made kinematic, the explosion at its head after 1 s, OnDeath after 4 s.
	[Fact]
	public void AlienCrawler_WakesPatrolsFiresAndDiesOfThreeThrownRockets() {
		Scene();
		HelicopterController player = Heli<HelicopterController>("Player", 1);
		Join(player.gameObject);
		GameObject crawlerObject = BootScenes.Make("Xenogiger", null, false);
		crawlerObject.transform.rotation = Quaternion.Euler(0, 90, 0);
		crawlerObject.AddComponent<Rigidbody>();
		MeshCollider crawlerCollider = crawlerObject.AddComponent<MeshCollider>();
		crawlerObject.AddComponent<EntityStats>().team = 2;
		OnMiniMap(crawlerObject);
		GameObject body = BootScenes.Make("Body", crawlerObject.transform);
		Animation animation = body.AddComponent<Animation>();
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
		crawler.leftRocketSpawn = Launcher<NPCSpawn>("Left Launcher", new Vector3(-5, 10, 0));
		crawler.rightRocketSpawn = Launcher<NPCSpawn>("Right Launcher", new Vector3(5, 10, 0));
		crawler.leftRocketSpawn.prefabToSpawn = crawler.rightRocketSpawn.prefabToSpawn = bigRocket;
		crawler.leftRocketMover = crawler.leftRocketSpawn.gameObject.AddComponent<Mover>();
		crawler.rightRocketMover = crawler.rightRocketSpawn.gameObject.AddComponent<Mover>();
		crawler.leftRocketMover.waypoints = new[] { crawler.leftRocketSpawn.transform };
		crawler.rightRocketMover.waypoints = new[] { crawler.rightRocketSpawn.transform };
		bool died = false;
		crawler.OnDeath = new UnityEngine.Events.UnityEvent();
		crawler.OnDeath.AddListener(() => died = true);
		crawlerObject.SetActive(true);
		SimpleFollow follow = SceneManagement.GetInstance().GetMainCameraSimpleFollow();

		crawler.WakeUp();
		EngineHost.RunFor(0.5f);
		Assert.Same(hint, follow.objectToFollow);
		Assert.True(EngineHost.RunUntil(() => crawler.behaviorMode == npc_AlienCrawlerController.BehaviorMode.GoToPosition2, 6f));
		Assert.Same(player.gameObject, follow.objectToFollow);
		Assert.Equal("Walk", animation.currentStateName);
		Assert.True(EngineHost.RunUntil(() => crawler.behaviorMode == npc_AlienCrawlerController.BehaviorMode.FireAtPosition2, 6f));
		Assert.True(crawlerObject.transform.position.x > 10f);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectsOfType<Rocket>().Count(r => !r.GetComponent<TractorBeamGrabbable>()) > 0, 2f));
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectsOfType<TractorBeamGrabbable>().Length >= 3, 20f));
		Assert.Contains(Object.FindObjectsOfType<TractorBeamGrabbable>(), g => g.transform.position.x < 0);

		Collision intoCrawler = new Collision(crawlerCollider, Vector3.zero, Vector3.left, Vector3.zero);
		Object.FindObjectsOfType<Rocket>().First(r => !r.GetComponent<TractorBeamGrabbable>()).SendMessage("OnCollisionEnter", intoCrawler);
		Assert.Equal(3, crawler.hp);
		foreach (TractorBeamGrabbable thrown in Object.FindObjectsOfType<TractorBeamGrabbable>().Take(3)) {
			thrown.SendMessage("OnCollisionEnter", intoCrawler);
		}
		Assert.Equal(npc_AlienCrawlerController.BehaviorMode.Dying, crawler.behaviorMode);
		Assert.True(crawler.isDead() && crawlerObject.GetComponent<Rigidbody>().isKinematic);
		EngineHost.RunFor(1.1f);
		Assert.NotNull(GameObject.Find("Explosion(Clone)"));
		Assert.False(died);
		EngineHost.RunFor(3f);
		Assert.True(died);
	}

	// J47: the cave boss sleeps, wakes (title, camera on its hint) and spins; lava rocks it touches
	// explode and take a life each (the second exposes the heart); touching the player pushes it,
	// sets it on fire and does 50; the heart's death places the finity stone rig, plays the stone
	// cutscene after 1 s and OnDeathServer after 3 s.
	[Fact]
	public void CaveBoss_WakesTakesLavaRocksHurtsThePlayerAndDiesIntoTheStoneCutscene() {
		Scene("COIILevel4Script");
		HelicopterController player = Heli<HelicopterController>("Player", 1);
		player.gameObject.AddComponent<PushableWithWeaponary>();
		player.transform.position = new Vector3(-20, 10, 0);
		EntityStats playerStats = player.GetComponent<EntityStats>();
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
		BoxCollider bodyCollider = body.AddComponent<BoxCollider>();
		BootScenes.Add<WindController>("Wind", body.transform);
		BootScenes.Add<WindController>("Wind 2", body.transform);
		GameObject hint = BootScenes.Make("Camera Target Hint", body.transform);
		GameObject mesh = BootScenes.Make("Mesh", body.transform);
		Animation animation = mesh.AddComponent<Animation>();
		mesh.AddComponent<HelicopterBody>();
		npc_CaveBossController boss = bossObject.AddComponent<npc_CaveBossController>();
		boss.startingTransform = BootScenes.Make("Start").transform;
		boss.startingTransform.position = new Vector3(0, 10, 0);
		boss.position1 = boss.position2 = boss.startingTransform;
		boss.wakingUpPosition = BootScenes.Make("Waking Up Position");
		boss.heart = BootScenes.Make("Heart", body.transform);
		boss.heart.transform.position = new Vector3(1, 12, 3);
		boss.trailParticles = new[] { Particles("Trail", body.transform) };
		boss.titleCard = BootScenes.Add<TMPro.TextMeshProUGUI>("Title Card", null);
		boss.explosionPrefab = Prefab("Explosion");
		boss.finityStone = BootScenes.Make("Finity Stone", null, false).AddComponent<FinityStone>();
		boss.finityStoneRig = BootScenes.Make("Finity Stone Rig");
		bool died = false;
		boss.OnDeathServer = new UnityEngine.Events.UnityEvent();
		boss.OnDeathServer.AddListener(() => died = true);
		bossObject.SetActive(true);
		EngineHost.Step();
		Assert.Equal("Asleep", animation.currentStateName);
		Assert.True(bodyCollider.isTrigger && !boss.finityStoneRig.activeSelf);

		boss.WakeMeUp();
		Assert.True(EngineHost.RunUntil(() => animation.currentStateName == "Attack_4_start", 12f));
		Assert.False(bodyCollider.isTrigger);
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

		bossObject.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
		EngineHost.Step();
		Assert.Equal(150f, playerStats.hp);
		Assert.True(player.GetComponent<Rigidbody>().velocity.x < -50f, "pushed " + player.GetComponent<Rigidbody>().velocity);
		Assert.Contains("Cave Boss/Helicopter Hit", MasterAudio.played);
		EngineHost.RunFor(0.5f);
		Assert.True(playerStats.hp < 150f, "burning");

		Vector3 heartAt = boss.heart.transform.position;
		boss.HeartHealthExhausted();
		Assert.True(boss.finityStoneRig.activeSelf && !boss.heart.activeSelf);
		Assert.Equal(new Vector3(heartAt.x, heartAt.y, 0), boss.finityStoneRig.transform.position);
		EngineHost.RunFor(1.1f);
		Assert.True(Logged("Finity stone cutscene") && boss.finityStone.gameObject.activeSelf);
		DialogManager dialog = DialogManager.GetInstance();
		Assert.True(dialog.fullDialogUI.gameObject.activeSelf || dialog.quickDialogUI.gameObject.activeSelf);
		Assert.False(died);
		EngineHost.RunFor(2f);
		Assert.True(died);
	}

	// J48: Dr Gort grows, raises his control panels, summons baddies 15 units from the player
	// (antennas glow, ear beams flash) up to 5 living, cannot summon once every panel is destroyed,
	// and walking his waypoints stops at 4 with "win".
	[Fact]
	public void GiantEngineer_GrowsSummonsWithinLimitsAndStopsAtTheWinWaypoint() {
		Scene();
		HelicopterController player = Heli<HelicopterController>("Player", 1);
		Join(player.gameObject);
		GameObject baddie = Prefab("Baddie", go => {
			go.AddComponent<Rigidbody>();
			go.AddComponent<EntityStats>().team = 2;
			go.AddComponent<HelicopterController>().shouldRespawn = false;
		});

		GameObject gortObject = BootScenes.Make("Dr Gort", null, false);
		Mover mover = gortObject.AddComponent<Mover>();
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
			gort.earBeams[i].gameObject.AddComponent<LineRendererUpdateLinePosition>().transformsToTrack = new Transform[2];
		}
		gort.spawner = Launcher<NPCSpawn>("Spawner", Vector3.zero);
		gort.spawnParticlesPrefab = Prefab("Spawn Particles");
		gortObject.SetActive(true);
		EngineHost.Step();
		Assert.False(gort.antennaGlowies[0].activeSelf || gort.controlPanels[0].gameObject.activeSelf || gort.earBeams[0].gameObject.activeSelf);

		gort.Grow();
		Assert.Equal("Grow", animator.currentStateName);
		gort.SpawnControlPanelsAppear();
		Assert.True(gort.controlPanels.All(p => p.gameObject.activeSelf));
		Assert.True(gort.Summon(baddie));
		Assert.Equal("Summon", animator.currentStateName);
		Assert.True(gort.antennaGlowies[0].activeSelf);
		EngineHost.RunFor(1.05f);
		GameObject first = GameObject.Find("Baddie(Clone)");
		Assert.Equal(15f, Vector3.Distance(first.transform.position, player.transform.position), 3);
		Assert.True(gort.earBeams[1].gameObject.activeSelf);
		EngineHost.RunFor(0.3f);
		Assert.False(gort.earBeams[1].gameObject.activeSelf || gort.antennaGlowies[0].activeSelf);
		for (int i = 0; i < 6; i++) {
			Assert.True(gort.Summon(baddie));
			EngineHost.RunFor(1.3f);
		}
		Assert.Equal(5, gort.GetNumberOfActiveBaddies());
		Assert.Equal(5, gort.countOfSpawnedBaddies);
		gort.DestroyAllSpawnedBaddies();
		Assert.Equal(0, gort.GetNumberOfActiveBaddies());
		gort.NotifyControlPanelDestroyed();
		gort.NotifyControlPanelDestroyed();
		Assert.False(gort.Summon(baddie));
		Assert.Equal("Hurt", animator.currentStateName);

		mover.keepGoing = true;
		Assert.True(EngineHost.RunUntil(() => animator.currentStateName == "win", 5f));
		EngineHost.RunFor(1f);
		Assert.Equal(mover.waypoints[4].position, gortObject.transform.position);
	}

	// J49: Dr Grag's energy ball steers its velocity toward the local player at 10 units/s² up to
	// 12 units/s, and turns as the player moves.
	[Fact]
	public void EnergyBall_HomesOnTheLocalPlayer() {
		Scene();
		HelicopterController player = Heli<HelicopterController>("Player", 1);
		Join(player.gameObject);
		GameObject ball = BootScenes.Make("Energy Ball", null, false);
		ball.transform.position = new Vector3(30, 0, 0);
		Rigidbody rigidbody = ball.AddComponent<Rigidbody>();
		ball.AddComponent<npc_EvilDrGragEnergyBallController>();
		ball.SetActive(true);

		EngineHost.RunFor(0.5f);
		Assert.Equal(-5f, rigidbody.velocity.x, 0.5f);
		EngineHost.RunFor(2f);
		Assert.Equal(new Vector3(-12, 0, 0), rigidbody.velocity);
		player.transform.position = new Vector3(30, 100, 0);
		EngineHost.RunFor(1f);
		Assert.True(rigidbody.velocity.y > 5f && rigidbody.velocity.x > -10f, "turning " + rigidbody.velocity);
	}

	// J50: a spawned engineer falls, marches on the ground, runs to its team's helicopter (unless
	// told not to), holds for an enemy, keeps the heading it is released with, walks to a station
	// and hacks it; its death plays a death clip, strips it, destroys it after 5 s and the spawn
	// makes a new one.
	[Fact]
	public void Engineer_MarchesHacksAStationDiesAndIsRespawned() {
		Scene();
		HelicopterController player = Heli<HelicopterController>("Player", 1);
		player.gameObject.tag = "Player";
		player.transform.position = new Vector3(-30, 0, 0);
		Join(player.gameObject);
		GameObject prefab = Prefab("Engineer", go => {
			go.AddComponent<Rigidbody>();
			go.AddComponent<BoxCollider>();
			go.AddComponent<EntityStats>().team = 1;
			go.AddComponent<ColliderDetection>();
			go.AddComponent<CanBePickedUp>();
			OnMiniMap(go);
			BootScenes.Add<Animation>("Body", go.transform);
			BootScenes.Add<EntityDetection>("Friend Zone", go.transform);
			BootScenes.Add<MonobehaviourDetection>("Fix It Detection Zone", go.transform);
			BootScenes.Add<MonobehaviourDetection>("Fix It Zone", go.transform);
			BootScenes.Add<EntityDetection>("Dont Continue Moving Zone", go.transform);
			go.AddComponent<npc_engineer>();
		});
		NPCSpawn spawn = Launcher<NPCSpawn>("Engineer Spawn", Vector3.zero);
		spawn.transform.rotation = Quaternion.Euler(0, 90, 0);
		spawn.prefabToSpawn = prefab;
		spawn.respawnDelay = 1f;
		npc_engineer engineer = spawn.ForceSpawnNowWithReturn().GetComponent<npc_engineer>();
		Rigidbody rigidbody = engineer.GetComponent<Rigidbody>();
		Animation animation = engineer.transform.Find("Body").GetComponent<Animation>();
		System.Action<string, string, Component> touch = (zone, message, other) =>
			engineer.transform.Find(zone).SendMessage(message, other.GetComponent<Collider>());

		EngineHost.Step();
		Assert.Equal("falling", animation.currentStateName);
		Assert.Equal(-5f, rigidbody.velocity.y);
		GameObject ground = BootScenes.Make("Ground");
		ground.AddComponent<Ground>();
		engineer.SendMessage("OnCollisionEnter", new Collision(ground.AddComponent<BoxCollider>(), Vector3.zero, Vector3.up, Vector3.zero));
		EngineHost.Step();
		Assert.Equal("walk", animation.currentStateName);
		Assert.Equal(5f, rigidbody.velocity.x, 3);
		touch("Friend Zone", "OnTriggerEnter", player);
		EngineHost.Step();
		Assert.Equal("run", animation.currentStateName);
		Assert.Equal(-8f, rigidbody.velocity.x, 3);
		engineer.SetCanRunToHeli(false);
		EntityStats enemy = Entity("Enemy", 2, new Vector3(3, 0, 0));
		touch("Friend Zone", "OnTriggerEnter", enemy);
		EngineHost.Step();
		Assert.Equal("idle-1", animation.currentStateName);
		Assert.Equal(Vector3.zero, rigidbody.velocity);
		touch("Friend Zone", "OnTriggerExit", enemy);
		engineer.GotPickedUp();
		engineer.transform.eulerAngles = new Vector3(0, 270, 0);
		engineer.SendMessage("OnGotReleased");
		EngineHost.RunFor(0.15f);
		Assert.Equal(-5f, rigidbody.velocity.x, 3);

		GameObject stationObject = BootScenes.Make("Station", null, false);
		stationObject.transform.position = new Vector3(10, 0, 0);
		stationObject.AddComponent<BoxCollider>();
		EngineerStation station = stationObject.AddComponent<EngineerStation>();
		station.teamsWhoCanHackMe = new int[0];
		station.OnStartedBeingHackedServer = new HackingUnityEvent();
		station.OnStoppedBeingHackedServer = new HackingUnityEvent();
		station.OnStartedBeingHacked = new UnityEngine.Events.UnityEvent();
		station.OnStoppedBeingHacked = new UnityEngine.Events.UnityEvent();
		station.OnStartedBeingHackedLocal = new UnityEngine.Events.UnityEvent();
		station.OnStoppedBeingHackedLocal = new UnityEngine.Events.UnityEvent();
		bool hacked = false;
		station.OnStartedBeingHacked.AddListener(() => hacked = true);
		stationObject.SetActive(true);
		touch("Fix It Detection Zone", "OnTriggerEnter", station);
		EngineHost.Step();
		Assert.Equal(8f, rigidbody.velocity.x, 3);
		touch("Fix It Zone", "OnTriggerEnter", station);
		EngineHost.RunFor(0.1f);
		Assert.Equal("tinker", animation.currentStateName);
		Assert.True(hacked);

		engineer.GetComponent<EntityStats>().ServerApplyDamage(enemy.gameObject, Vector3.zero, 1000f);
		Assert.StartsWith("death", animation.currentStateName);
		Assert.True(engineer.isDead() && rigidbody.isKinematic);
		EngineHost.Step();
		Assert.Null(engineer.GetComponent<Collider>());
		EngineHost.RunFor(5f);
		Assert.True(engineer == null);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<npc_engineer>() != null, 1.1f));
	}
}
