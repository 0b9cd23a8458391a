using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using EZCameraShake;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>A host (server and local client at once) with no scene loaded, for plain component tests.</summary>
internal static class LocalHost {
	internal static void Start() {
		NetworkServer.Listen(7777);
		ClientScene.ConnectLocalServer();
		EngineHost.Step();
	}

	// Built inactive, filled, then switched on and spawned by the server, as a scene object is.
	internal static GameObject Spawn(string name, Vector3 at, System.Action<GameObject> fill) {
		GameObject go = BootScenes.Make(name, null, false);
		go.transform.position = at;
		go.AddComponent<NetworkIdentity>();
		fill(go);
		go.SetActive(true);
		NetworkServer.Spawn(go);
		return go;
	}

	// A prefab as the editor keeps it: active, out of every scene.
	internal static GameObject Prefab(string name, System.Action<GameObject> fill) {
		GameObject go = BootScenes.Make(name, null, false);
		fill(go);
		EngineHost.MakePrefab(go);
		go.SetActive(true);
		return go;
	}

	internal static EntityStats Entity(string name, Vector3 at, int team, float hp, System.Action<GameObject> fill = null) {
		return Spawn(name, at, go => {
			go.AddComponent<BoxCollider>();
			go.AddComponent<Rigidbody>();
			go.AddComponent<PushableWithWeaponary>();
			EntityStats stats = go.AddComponent<EntityStats>();
			stats.team = team;
			stats.maxHP = (int)hp;
			stats.hp = hp;
			fill?.Invoke(go);
		}).GetComponent<EntityStats>();
	}
}

/// <summary>Records the messages the game sends to an entity or to the level.</summary>
public class MessageLog : MonoBehaviour {
	public GameObject damagedBy;
	public System.Collections.Generic.List<string> got = new System.Collections.Generic.List<string>();
	void OnReceivedDamage(GameObject shooter) { this.damagedBy = shooter; }
	void OnHealthExhausted() { this.got.Add("OnHealthExhausted"); }
	void OnBombDeliveredAgainstTeam(BaseControl team) { this.got.Add("OnBombDeliveredAgainstTeam"); }
	void OnChickenDestroyed() { this.got.Add("OnChickenDestroyed"); }
	void OnDestroyGiantShield() { this.got.Add("OnDestroyGiantShield"); }
}

public class CombatTests : LevelTest {
	// J28: damage and healing stay within 0..maxHP, the other entity's health bar follows, fire burns
	// 2 HP a tick until it ends, daze shows its object for its time, energy is clamped, and 0 HP
	// sends OnHealthExhausted once. The local player's loss is counted, shown as pain towards the
	// shooter and shakes the main camera.
	[Fact]
	public void EntityStats_DamageHealingFireDazeEnergyAndDeath() {
		Play<NetworkBehaviorExtensions>("Range");
		CameraShaker shaker = SceneManagement.GetInstance().mainCamera.gameObject.AddComponent<CameraShaker>();
		GameObject hud = BootScenes.Make("HUD", null, false);
		hud.AddComponent<RectTransform>().sizeDelta = new Vector2(800, 600);
		UIPainController pain = hud.AddComponent<UIPainController>();
		pain.painIndicator = BootScenes.Add<ParticleSystem>("Pain", hud.transform);
		pain.painIndicator.gameObject.AddComponent<RectTransform>();
		hud.SetActive(true);
		ParticleSystem fire = BootScenes.Add<ParticleSystem>("Fire Particles", null);
		GameObject dazed = null;
		EntityStats stats = LocalHost.Entity("Tank", Vector3.zero, 2, 50, go => {
			go.AddComponent<MessageLog>();
			BootScenes.Make("Health Bar Tracker", go.transform);
			dazed = BootScenes.Make("Dazed", go.transform, false);
			go.GetComponent<EntityStats>().dazedObject = dazed;
			go.GetComponent<EntityStats>().hasInfiniteBlasterEnergy = false;
		});
		EngineHost.Step();
		GameObject shooter = BootScenes.Make("Shooter");

		stats.ServerApplyDamage(shooter, Vector3.zero, 20);
		stats.ServerAdjustHealth(5);
		EngineHost.Step();
		Assert.Equal(35, stats.hp);
		Assert.Same(shooter, stats.GetComponent<MessageLog>().damagedBy);
		Assert.Equal(0.7f, Object.FindObjectOfType<HealthBar>().fill.localScale.x, 3);
		stats.ServerAdjustHealth(100);
		Assert.Equal(50, stats.hp);

		stats.ServerSetOnFire(0.5f);
		EngineHost.RunFor(1f);
		Assert.InRange(stats.hp, 38, 44);
		Assert.True(fire.particleCount > 0);

		stats.ServerSetDazedFor(0.5f);
		EngineHost.Step();
		Assert.True(dazed.activeSelf && stats.IsDazed());
		EngineHost.RunFor(0.6f);
		Assert.False(dazed.activeSelf);

		stats.ServerAdjustBlasterEnergy(-5000);
		Assert.Equal(0, stats.blasterEnergy);
		Assert.False(stats.HasEnoughBlasterEnergy(1));

		stats.ServerApplyDamage(null, Vector3.zero, 1000);
		stats.ServerApplyDamage(null, Vector3.zero, 10);
		stats.ServerAdjustHealth(10);
		Assert.Equal(0, stats.hp);
		Assert.Equal(new[] { "OnHealthExhausted" }, stats.GetComponent<MessageLog>().got);

		EntityStats me = SceneManagement.GetInstance().localPlayer.entityStats;
		shooter.transform.position = me.transform.position + Vector3.right * 5;
		me.ServerApplyDamage(shooter, Vector3.zero, 25);
		EngineHost.Step();
		Assert.Equal(new Vector2(400, 0), ((RectTransform)pain.painIndicator.transform).anchoredPosition);
		Assert.Equal(0.5f, shaker.ShakeInstances.Single().Magnitude, 3);
		SceneManagement.GetInstance().GiveGenericStarsOnWin();
		Assert.True(Logged("hp lost 25"));
	}

	// The player's blaster: it aims from the craft and fires the vulcan bolt.
	internal static void Gun(GameObject player) {
		ShootingController gun = player.AddComponent<ShootingController>();
		gun.gunParent = player.transform;
		gun.gunMuzzlePosition = BootScenes.Make("Muzzle", player.transform).transform;
		gun.vulcanProjectile = LocalHost.Prefab("Vulcan Projectile", p => p.AddComponent<F3DProjectile>()).transform;
	}

	// J29: the local player's sniper shot is fired (energy spent, a tracer made), a second shot is
	// refused for want of energy; its hit kills and pushes an enemy and counts a sniper kill; a
	// negative-damage blaster heals a team mate.
	[Fact]
	public void Shooting_SpendsEnergy_DamagesEnemy_HealsTeamMate() {
		Play<NetworkBehaviorExtensions>("Shooting Range", playerExtras: Gun);
		HelicopterController player = SceneManagement.GetInstance().localPlayer;
		ShootingController gun = player.GetComponent<ShootingController>();
		player.entityStats.hasInfiniteBlasterEnergy = false;
		player.entityStats.blasterEnergy = 15;
		gun.SetCurrentBlasterInfo(new BlasterInfo { id = 4, damage = 30, impact = 5, blasterEnergyUsage = 10 });
		EngineHost.Step();

		gun.Shoot(new Vector3(1, -1, 0).normalized);
		EngineHost.RunFor(0.5f);
		gun.Shoot(new Vector3(1, -1, 0).normalized);
		F3DProjectile tracer = Object.FindObjectsOfType<F3DProjectile>().Single();
		Assert.Same(gun, tracer.originShootingController);
		Assert.Equal(5, player.entityStats.blasterEnergy);

		EntityStats enemy = LocalHost.Entity("Enemy", new Vector3(0, -10, 0), 2, 30);
		gun.OnTargetHit(player.entityStats, enemy.gameObject, enemy, false, enemy.transform.position, Vector3.down, 0);
		Assert.Equal(0, enemy.hp);
		Assert.True(enemy.GetComponent<Rigidbody>().velocity.y < 0);

		EntityStats mate = LocalHost.Entity("Mate", new Vector3(0, -10, 0), 1, 50);
		mate.hp = 20;
		gun.SetCurrentBlasterInfo(new BlasterInfo { id = 1, damage = -10 });
		gun.OnTargetHit(player.entityStats, mate.gameObject, mate, false, mate.transform.position, Vector3.down, 0);
		Assert.Equal(30, mate.hp);

		SceneManagement.GetInstance().GiveGenericStarsOnWin();
		Assert.True(Logged("shots 1, sniper kills 1"));
	}

	// The blaster a remote client picks is the one a dedicated server charges and damages with.
	[Fact]
	public void DedicatedServer_TakesTheBlasterARemoteClientPicks() {
		BootGame();
		NetworkServer.Listen(7777);
		ShootingController gun = LocalHost.Spawn("Player", Vector3.zero, go => { go.AddComponent<EntityStats>(); go.AddComponent<ShootingController>(); }).GetComponent<ShootingController>();
		gun.CmdSetCurrentBlasterInfo(1);
		EngineHost.Step();
		Assert.Same(GameManagement.GetInstance().GetBlasterInfo(1), gun.GetCurrentBlasterInfo());
	}

	// A bomb as its prefab holds it: the bodies, stats, and the explosion it shows.
	internal static void FillBomb(GameObject go) {
		go.AddComponent<Rigidbody>();
		go.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
		foreach (string body in new[] { "Normal Body", "Mini Body", "Floating Body", "Fast Drop Body" }) {
			Transform bodyTransform = BootScenes.Make(body, go.transform).transform;
			BootScenes.Make("Mesh", bodyTransform);
			BootScenes.Add<ParticleSystem>("Trail", bodyTransform);
		}
		EntityStats stats = go.AddComponent<EntityStats>();
		stats.hp = 1;
		go.AddComponent<Bomb>().mediumExplosionParticles = LocalHost.Prefab("Medium Explosion", p => p.AddComponent<ParticleSystem>());
	}

	// A collider of its own that stands for the entity it is part of.
	static void Part(GameObject entity, string name) {
		EntityStatsProxy part = BootScenes.Add<EntityStatsProxy>(name, entity.transform);
		part.entityStats = entity.GetComponent<EntityStats>();
		part.gameObject.AddComponent<BoxCollider>();
	}

	static Bomb MakeBomb(Vector3 at) {
		return LocalHost.Spawn("Bomb", at, FillBomb).GetComponent<Bomb>();
	}

	// J30: the bomb's direct hit takes maximumDamage, others in the radius take a linear share and a
	// push, once a unit however many colliders it has, those outside none; the explosion shows and the bomb is gone after its trail fades. A
	// shot bomb explodes in place a quarter second later.
	[Fact]
	public void Bomb_DirectHitAndFalloff_AndExplodesWhenShot() {
		LocalHost.Start();
		GameObject shooter = BootScenes.Make("Shooter");
		Bomb bomb = MakeBomb(Vector3.zero);
		bomb.init(shooter, Vector3.down * 5, 1);
		EntityStats hit = LocalHost.Entity("Hit", new Vector3(0, -1, 0), 2, 200, go => Part(go, "Skid"));
		EntityStats near = LocalHost.Entity("Near", new Vector3(3, 0, 0), 2, 200, go => Part(go, "Wing"));
		EntityStats far = LocalHost.Entity("Far", new Vector3(10, 0, 0), 2, 200);
		EngineHost.Step();

		bomb.SendMessage("OnCollisionEnter", new Collision(hit.transform.Find("Skid").GetComponent<Collider>(), new Vector3(0, -0.5f, 0), Vector3.up, Vector3.down * 5));
		Assert.Equal(100, hit.hp);
		Assert.Equal(150, near.hp, 3);
		Assert.True(near.GetComponent<Rigidbody>().velocity.x > 0);
		Assert.Equal(200, far.hp);
		Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("Medium Explosion"));
		EngineHost.RunFor(1.2f);
		Assert.True(bomb == null);

		Bomb shot = MakeBomb(new Vector3(9, 0, 0));
		EngineHost.Step();
		shot.GetComponent<EntityStats>().ServerApplyDamage(shooter, shot.transform.position, 5);
		EngineHost.RunFor(0.1f);
		Assert.Equal(200, far.hp);
		EngineHost.RunFor(0.3f);
		Assert.Equal(200 - 100 * 5 / 6f, far.hp, 3);
	}
}
