using System.Linq;
using UnityEngine;
using Xunit;
using CF2Input = ControlFreak2.CF2Input;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>The player's controls, through a level the game starts and the loadout it sends.</summary>
public class ControlsTests : LevelTest {
	static HelicopterController PlayWithGun() {
		Play<NetworkBehaviorExtensions>("Range", playerExtras: CombatTests.Gun);
		return SceneManagement.GetInstance().localPlayer;
	}

	static void Press(string button) {
		CF2Input.SetButton(button, true);
		EngineHost.Step();
		CF2Input.SetButton(button, false);
		EngineHost.Step();
	}

	static RocketInfo LoadoutRocket() {
		RocketInfo info = GameManagement.GetInstance().GetRocketInfo(0);
		info.prefab = LocalHost.Prefab("Rocket", go => { go.AddComponent<Rigidbody>(); go.AddComponent<BoxCollider>(); go.AddComponent<Rocket>(); });
		info.speed = 30;
		info.damage = 40;
		info.reloadTime = 1;
		return info;
	}

	// J29: the aim stick fires the loadout's blaster; its bolt flies into an enemy, takes the
	// blaster's damage off it and is gone.
	[Fact]
	public void AimStick_ShootsTheLoadoutBlaster_AndTheBoltHits() {
		HelicopterController player = PlayWithGun();
		Assert.Same(GameManagement.GetInstance().GetBlasterInfo(0), player.GetComponent<ShootingController>().GetCurrentBlasterInfo());
		EntityStats enemy = LocalHost.Entity("Enemy", player.transform.position + new Vector3(20, -20, 0), 2, 50);
		CF2Input.SetAxis("Horizontal2", 1f);
		CF2Input.SetAxis("Vertical2", -1f);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectsOfType<F3DProjectile>().Any(), 1f));
		CF2Input.SetAxis("Horizontal2", 0f);
		CF2Input.SetAxis("Vertical2", 0f);
		EngineHost.RunFor(1f);
		Assert.Equal(40, enemy.hp);
		Assert.Empty(Object.FindObjectsOfType<F3DProjectile>());
	}

	// A blaster that shoots on release sights with its laser while the stick is held and fires
	// when it is let go.
	[Fact]
	public void AimStick_ShootsOnRelease_ShowsTheLaserUntilLetGo() {
		HelicopterController player = PlayWithGun();
		ShootingController gun = player.GetComponent<ShootingController>();
		gun.sightingLaser = BootScenes.Add<LineRenderer>("Laser", player.transform);
		gun.SetCurrentBlasterInfo(new BlasterInfo { id = 4, damage = 30, shootsOnRelease = true, showLaser = true });
		CF2Input.SetAxis("Horizontal2", 1f);
		EngineHost.RunFor(0.5f);
		Assert.True(gun.sightingLaser.gameObject.activeSelf);
		Assert.Empty(Object.FindObjectsOfType<F3DProjectile>());
		CF2Input.SetAxis("Horizontal2", 0f);
		EngineHost.Step();
		Assert.Single(Object.FindObjectsOfType<F3DProjectile>());
		Assert.False(gun.sightingLaser.gameObject.activeSelf);
	}

	// The rocket button launches the loadout's rocket with its values, the way the helicopter
	// faces from the start.
	[Fact]
	public void RocketButton_LaunchesTheLoadoutRocket() {
		HelicopterController player = PlayWithGun();
		LoadoutRocket();
		Press("RocketButton");
		Rocket rocket = Object.FindObjectOfType<Rocket>();
		Assert.Equal(Vector3.right * 30, rocket.GetComponent<Rigidbody>().velocity);
		Assert.True(rocket.damage == 40 && rocket.hasAuthority); // spawned by the server
		Assert.True(Vector3.Angle(Vector3.right, player.helicopterBody.transform.forward) < 1f);
	}

	// No more than one rocket a reloadTime, none while controls are suspended.
	[Fact]
	public void RocketButton_WaitsForTheReload_AndNotWhileSuspended() {
		PlayWithGun();
		LoadoutRocket();
		Press("RocketButton");
		Press("RocketButton");
		Assert.Single(Object.FindObjectsOfType<Rocket>());
		EngineHost.RunFor(1f);
		SceneManagement.GetInstance().SuspendControls();
		Press("RocketButton");
		Assert.Single(Object.FindObjectsOfType<Rocket>());
		SceneManagement.GetInstance().ResumeControls();
		Press("RocketButton");
		Assert.Equal(2, Object.FindObjectsOfType<Rocket>().Length);
	}

	// Each rocket spends its energy: 1000 holds three of 333, not a fourth.
	[Fact]
	public void RocketButton_SpendsBlasterEnergy_NoneWhenTooLittle() {
		PlayWithGun().entityStats.hasInfiniteBlasterEnergy = false;
		LoadoutRocket().timeToLive = 10;
		for (int i = 0; i < 4; i++) {
			Press("RocketButton");
			EngineHost.RunFor(1f);
		}
		Assert.Equal(3, Object.FindObjectsOfType<Rocket>().Length);
	}

	// A rocket with causesDazeTime dazes what it hits; one with blowUpOnCollision off flies on
	// through a collision and blows up when its time ends.
	[Fact]
	public void Rocket_DazesWhatItHits_OrSurvivesCollisionsWhenSetSo() {
		HelicopterController player = PlayWithGun();
		RocketInfo info = LoadoutRocket();
		info.causesDazeTime = 5;
		EntityStats enemy = LocalHost.Entity("Enemy", player.transform.position + Vector3.right * 30, 2, 100);
		Collision hit = new Collision(enemy.GetComponent<Collider>(), enemy.transform.position, Vector3.left, Vector3.right);
		Rocket HitEnemy() { // no physics solver: the rocket is put where it meets the enemy
			Press("RocketButton");
			Rocket rocket = Object.FindObjectOfType<Rocket>();
			rocket.transform.position = enemy.transform.position;
			rocket.SendMessage("OnCollisionEnter", hit);
			EngineHost.Step();
			return rocket;
		}
		Assert.True(HitEnemy() == null && enemy.IsDazed() && enemy.hp == 60);

		info.blowUpOnCollision = false;
		EngineHost.RunFor(6f);
		Rocket survivor = HitEnemy();
		Assert.True(survivor != null && enemy.hp == 60 && !enemy.IsDazed());
		EngineHost.RunFor(4f);
		Assert.True(survivor == null);
	}

	// J30: the bomb button drops the loadout's bomb with the helicopter's velocity; on contact it
	// takes the bomb's damage off what it meets.
	[Fact]
	public void BombButton_DropsTheLoadoutBomb_ThatExplodesOnContact() {
		HelicopterController player = PlayWithGun();
		BombInfo info = GameManagement.GetInstance().GetBombInfo(0);
		info.prefab = LocalHost.Prefab("Bomb", CombatTests.FillBomb);
		info.damage = 70;
		info.radius = 2;
		CF2Input.SetAxis("Horizontal", 1f);
		Press("BombButton");
		Bomb bomb = Object.FindObjectOfType<Bomb>();
		Assert.Equal(player.maxSpeed, bomb.GetComponent<Rigidbody>().velocity.x, 3);
		EntityStats target = LocalHost.Entity("Target", bomb.transform.position + Vector3.down * 5, 2, 100);
		bomb.SendMessage("OnCollisionEnter", new Collision(target.GetComponent<Collider>(), target.transform.position, Vector3.up, Vector3.down));
		Assert.Equal(30, target.hp);
	}

	// J41/J59: an ATM that meets the grabber is held (beamed, the beam drawn to it), hangs at the
	// grabber as the helicopter flies, and stays behind once the release button lets it go.
	[Fact]
	public void Grabber_CarriesTheAtm_UntilTheReleaseButton() {
		EarthLevel2Management level = Play<EarthLevel2Management>("Earth Level 2", FillReferences);
		Next();
		HelicopterController player = SceneManagement.GetInstance().localPlayer;
		GameObject grabber = player.helicopterBody.tractorBeamGrabber;
		BeamRenderer beam = player.GetComponentInChildren<BeamRenderer>(true);
		level.atm.AddComponent<TractorBeamGrabbable>();
		grabber.SendMessage("OnTriggerEnter", level.atm.AddComponent<BoxCollider>());
		EngineHost.Step();
		Assert.True(player.IsCarryingEntity() && level.atm.GetComponent<TractorBeamGrabbable>().IsBeingTractorBeamed() && beam.gameObject.activeSelf);
		player.transform.position += new Vector3(10, 5, 0);
		EngineHost.Step();
		Assert.Equal(grabber.transform.position, level.atm.transform.position);
		Assert.Equal(level.atm.transform.position, beam.GetComponent<LineRenderer>().GetPosition(1));

		Press("ReleaseButton");
		Assert.False(player.IsCarryingEntity() || beam.gameObject.activeSelf);
		player.transform.position += new Vector3(10, 5, 0);
		EngineHost.Step();
		Assert.NotEqual(grabber.transform.position, level.atm.transform.position);
	}
}
