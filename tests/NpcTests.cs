using System.Linq;
using DarkTonic.MasterAudio;
using EZCameraShake;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// NPCs run on the server: each test builds the level objects the NPC meets as the scene holds
/// them, starts a host, and builds the NPC as its prefab holds it.
/// </summary>
public abstract class NpcTest : GameTest {
	// A level as its scene holds it, run as a host: the main camera (followed, shakeable), Scene
	// Management with teams 1 and 2 (one spawn each), Game Play Management and the HUD. With a
	// script, the level is a catalogued campaign scene whose dialogs come from that script.
	protected static SceneManagement Scene(string script = null) {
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
	protected static void Join(GameObject player) {
		player.SetActive(true);
		NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], player, 0);
	}

	protected static Team Team(int id, Vector3 at) {
		GameObject spawnObject = BootScenes.Make("Spawn " + id, null, false);
		spawnObject.transform.position = at;
		Spawn spawn = spawnObject.AddComponent<Spawn>();
		spawn.colorGrade = spawnObject.AddComponent<ColorGrade>();
		spawnObject.SetActive(true);
		return new Team { teamID = id, checkpointNumberToSpawnGroup = new[] { new PlayerGroupSpawn { playerSpawns = new[] { spawn } } } };
	}

	// A helicopter as its prefab holds it (inactive): Rigidbody, collider, EntityStats of `team`,
	// a "Body" child with its HelicopterBody, and the controller T.
	protected static T Heli<T>(string name, int team) where T : HelicopterController {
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

	protected static EntityStats Entity(string name, int team, Vector3 at, float hp = 200f) {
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
	protected static void OnMiniMap(GameObject go) {
		go.AddComponent<MiniMapEntity>().perTeamMiniMapEntryPrefab = new MiniMapEntry[3];
	}

	protected static GameObject Prefab(string name, System.Action<GameObject> fill = null) {
		GameObject go = BootScenes.Make(name, null, false);
		if (fill != null) {
			fill(go);
		}
		EngineHost.MakePrefab(go).SetActive(true);
		return go;
	}

	protected static T Launcher<T>(string name, Vector3 at) where T : Component {
		GameObject go = BootScenes.Make(name, null, false);
		go.transform.position = at;
		T component = go.AddComponent<T>();
		go.SetActive(true);
		return component;
	}

	protected static ParticleSystem Particles(string name, Transform parent) {
		return BootScenes.Add<ParticleSystem>(name, parent);
	}
}

public class NpcTests : NpcTest {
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

	// J50: a spawned engineer falls, marches on the ground, holds for an enemy, keeps the heading
	// it is released with, walks to a station and hacks it; its death plays a death clip, strips
	// it, destroys it after 5 s and the spawn makes a new one.
	[Fact]
	public void Engineer_MarchesHacksAStationDiesAndIsRespawned() {
		Scene();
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

	// J51: grabbed by the tractor beam, the fat unicorn goes limp: its animator stops and every
	// bone under the root becomes a physics body.
	[Fact]
	public void FatUnicorn_GoesRagdollWhenTheTractorBeamEngagesIt() {
		GameObject unicorn = BootScenes.Make("Fat Unicorn", null, false);
		FatUnicornBossController boss = unicorn.AddComponent<FatUnicornBossController>();
		boss.animator = unicorn.AddComponent<Animator>();
		boss.rootBone = BootScenes.Make("Root Bone", unicorn.transform);
		Rigidbody[] bones = { boss.rootBone.AddComponent<Rigidbody>(), BootScenes.Add<Rigidbody>("Spine", boss.rootBone.transform) };
		foreach (Rigidbody bone in bones) {
			bone.isKinematic = true;
		}
		unicorn.SetActive(true);

		unicorn.SendMessage("EngagedByTractorBeam", BootScenes.Make("Player"));
		EngineHost.RunFor(0.05f);
		Assert.True(Logged("Engaged!"));
		Assert.False(boss.animator.enabled);
		Assert.All(bones, bone => Assert.False(bone.isKinematic));
	}

	// A base as its prefab holds it: the destroyer, detector, door, force field, smoke, explosion,
	// spawn limiter and spawn point its Awake and Start look up, and tank and engineer prefabs.
	static BaseControl Base(int team, Vector3 at) {
		GameObject go = BootScenes.Make("Base " + team, null, false);
		go.transform.position = at;
		BaseControl control = go.AddComponent<BaseControl>();
		control.team = team;
		control.NPCDestroyer = BootScenes.Add<TriggerDestroyByType>("NPC Destroyer", go.transform);
		control.nukeTruckDetector = BootScenes.Add<TriggerByType>("Nuke Truck Detector", go.transform);
		control.door = BootScenes.Add<Mover>("Door", go.transform);
		control.door.waypoints = new[] { control.door.transform, control.door.transform };
		GameObject forceField = BootScenes.Make("Force Field", go.transform);
		BootScenes.Make("Force Field Mesh Front", forceField.transform);
		BootScenes.Make("Force Field Mesh Back", forceField.transform);
		BootScenes.Make("Smoke", go.transform);
		control.explosion = Particles("Explosion", go.transform);
		BootScenes.Add<EntityDetection>("Spawn Limiter", go.transform);
		BootScenes.Make("SpawnTransform", go.transform);
		control.tankPrefab = Prefab("Tank", unit => unit.AddComponent<EntityStats>());
		control.engineerPrefab = Prefab("Engineer Unit", unit => unit.AddComponent<EntityStats>());
		go.SetActive(true);
		return control;
	}

	// J52: the base-battle director (Rainbow Level 2's) spawns the enemy helicopter at a team 2
	// spawn with its HP and speed, then each second flies it: a nuke truck past the panic hint
	// first (4x fire rate), else healing below 75 HP and on until 125, else the player or ground
	// units; the base re-buys a dead helicopter with no lives left, and orders its unit set when
	// the force field is off.
	[Fact]
	public void BaseBattleDirector_FliesTheEnemyHelicopterAndRunsTheEnemyBase() {
		SceneManagement scene = Scene("COIILevel4Script");
		BootScenes.Add<SpaceShipController>("Space Ship", null).camera = BootScenes.Add<Camera>("Space Ship Camera", null);
		HelicopterController player = Heli<HelicopterController>("Player", 1);
		player.transform.position = new Vector3(-40, 0, 0);
		Join(player.gameObject);
		BaseControl theirs = Base(2, new Vector3(60, 0, 0));
		scene.teams[0].baseControl = Base(1, new Vector3(-60, 0, 0));
		scene.teams[1].baseControl = theirs;
		GameObject directorObject = BootScenes.Make("Director", null, false);
		RainbowLevel2Controller director = directorObject.AddComponent<RainbowLevel2Controller>();
		director.myBaseControl = scene.teams[0].baseControl;
		director.theirBaseControl = theirs;
		director.units = new[] { BaseControl.Units.Tank, BaseControl.Units.Engineer };
		director.healingTransformHint = BootScenes.Make("Healing Hint");
		director.healingTransformHint.transform.position = new Vector3(20, 40, 0);
		director.nukeTruckPanicHint = BootScenes.Make("Panic Hint");
		director.forceField = BootScenes.Make("Force Field");
		director.enemyHeliPrefab = Prefab("Enemy Heli", go => {
			go.AddComponent<Rigidbody>();
			go.AddComponent<EntityStats>().team = 2;
			BootScenes.Add<HelicopterBody>("Body", go.transform);
			go.AddComponent<HelicopterController>();
			go.AddComponent<npc_HeliController>();
			ShootingController gun = go.AddComponent<ShootingController>();
			gun.gunParent = go.transform;
			gun.gunMuzzlePosition = BootScenes.Make("Muzzle", go.transform).transform;
			gun.vulcanProjectile = Prefab("Vulcan Projectile", p => p.AddComponent<F3DProjectile>()).transform;
		});
		directorObject.SetActive(true);
		EngineHost.Step();
		Assert.False(theirs.isPlaying);

		director.OnInitialConversationFinished();
		npc_HeliController enemy = Object.FindObjectOfType<npc_HeliController>();
		HelicopterController enemyHeli = enemy.GetComponent<HelicopterController>();
		EntityStats enemyStats = enemy.GetComponent<EntityStats>();
		Assert.Equal(new Vector3(20, 10, 0), enemy.transform.position);
		Assert.Equal(20f, enemyHeli.maxSpeed);
		Assert.True(enemyStats.hp == 150f && enemyStats.maxHP == 150 && theirs.isPlaying);
		EngineHost.RunFor(1.1f);
		Assert.True(Logged("ATTACKING PLAYER") || Logged("ATTACKING GROUND UNITS"));

		System.Func<Vector3, bool> headingFor = target =>
			Vector3.Angle(enemy.GetComponent<Rigidbody>().velocity, target - enemy.transform.position) < 1f;
		enemyStats.hp = 60;
		EngineHost.RunFor(1.1f);
		Assert.True(headingFor(new Vector3(20, 40, 0)));
		enemyStats.hp = 100;
		EngineHost.RunFor(6f);
		Assert.True(headingFor(new Vector3(20, 40, 0)));
		EntityStats truck = Entity("Nuke Truck", 1, new Vector3(5, 0, 0));
		truck.gameObject.AddComponent<npc_NukeTruckController>();
		EngineHost.RunFor(1.1f);
		Assert.True(headingFor(truck.transform.position));
		Assert.Equal(0.2f, enemy.timeBetweenShots, 3);
		enemy.transform.position = truck.transform.position + Vector3.up * 8; // no physics solver: placed in range
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectsOfType<F3DProjectile>().Any(p => p.originEntityStats == enemyStats), 1f));
		Object.Destroy(truck.gameObject);

		theirs.lives = 0;
		theirs.credits = 35;
		enemyStats.ServerInstantKill();
		EngineHost.Step();
		Assert.InRange(theirs.credits, 5, 6); // 30 for the helicopter (and a deposit may land)
		Assert.True(EngineHost.RunUntil(() => !enemyHeli.isDead, 3f));
		Assert.Equal(0, theirs.lives);

		director.forceField.SetActive(false);
		theirs.credits = 100;
		EngineHost.RunFor(1f);
		Assert.InRange(theirs.credits, 70, 71);
		Assert.NotNull(GameObject.Find("Tank(Clone)"));
		Assert.NotNull(GameObject.Find("Engineer Unit(Clone)"));
	}
}
