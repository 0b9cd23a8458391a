using System.Linq;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class PropsTests : LevelTest {
	// Something the tractor beam can carry, built as its prefab holds it.
	static GameObject Carryable(string name, System.Action<GameObject> fill) {
		GameObject go = BootScenes.Make(name, null, false);
		go.AddComponent<Rigidbody>();
		go.AddComponent<BoxCollider>();
		go.AddComponent<TractorBeamGrabbable>();
		fill(go);
		go.SetActive(true);
		return go;
	}

	// J41: while beamed the ATM sheds cash (3/s), not after release; a released paratrooper falls
	// again; the beam is drawn between the craft and its load; the wallet is collected by the level
	// when picked up; the pig loses its bounce; a chicken tells the level when destroyed, but not
	// once delivered.
	[Fact]
	public void TractorBeamCarryables_PickUpAndRelease() {
		Play<LV427Level2Management>("LV427 Level 2", l => l.titleCard = BootScenes.Add<TextMeshProUGUI>("Title Card", null));
		HelicopterController player = SceneManagement.GetInstance().localPlayer;
		MessageLog level = GamePlayManagement.GetInstance().gameObject.AddComponent<MessageLog>();

		GameObject atm = Carryable("ATM", go => { BootScenes.Add<ParticleSystem>("Cash Particles", go.transform); go.AddComponent<ATMController>(); });
		ParticleSystem cash = atm.GetComponentInChildren<ParticleSystem>();
		player.PickUpWithTractorBeam(atm);
		EngineHost.RunFor(0.3f);
		Assert.Equal(3f, cash.emission.rateOverTime.constant);
		player.ReleaseTractorBeam();
		EngineHost.RunFor(0.3f);
		Assert.Equal(0f, cash.emission.rateOverTime.constant);

		GameObject paratrooper = Carryable("Paratrooper", go => { go.AddComponent<npc_paratrooper>(); go.AddComponent<CanBePickedUp>(); });
		paratrooper.SendMessage("OnCollisionEnter", new Collision(BootScenes.Make("Ground").AddComponent<BoxCollider>(), Vector3.zero, Vector3.up, Vector3.down));
		BeamRenderer beam = BootScenes.Make("Beam", player.transform).AddComponent<BeamRenderer>();
		beam.gameObject.AddComponent<LineRenderer>();
		EngineHost.Step();
		player.PickUpWithTractorBeam(paratrooper);
		beam.TurnOn(player.transform, paratrooper.transform);
		Assert.True(beam.gameObject.activeSelf && paratrooper.GetComponent<TractorBeamGrabbable>().IsBeingTractorBeamed());
		Assert.Equal(paratrooper.transform.position, beam.GetComponent<LineRenderer>().GetPosition(1));
		Assert.False(paratrooper.GetComponent<npc_paratrooper>().IsFalling());
		player.ReleaseTractorBeam();
		Assert.True(paratrooper.GetComponent<npc_paratrooper>().IsFalling());
		Assert.False(paratrooper.GetComponent<TractorBeamGrabbable>().IsBeingTractorBeamed());

		GameObject wallet = Carryable("Wallet", go => go.AddComponent<WalletWCashController>());
		player.PickUpWithTractorBeam(wallet);
		EngineHost.Step();
		Assert.True(wallet == null);
		Assert.Contains("UI/Wallet Picked Up", MasterAudio.played);

		PigController pig = Carryable("Pig", go => go.AddComponent<PigController>()).GetComponent<PigController>();
		pig.GetComponent<Collider>().sharedMaterial = new PhysicMaterial();
		pig.RemoveBounciness();
		Assert.Null(pig.GetComponent<Collider>().sharedMaterial);

		EntityStats Chicken() => LocalHost.Entity("Chicken", Vector3.zero, 0, 10, go => { go.AddComponent<TractorBeamGrabbable>(); go.AddComponent<ChickenDrumstickController>(); });
		EntityStats delivered = Chicken(), burnt = Chicken();
		delivered.SendMessage("OnCollidedWithLunchLocation");
		delivered.ServerApplyDamage(null, Vector3.zero, 100);
		burnt.ServerApplyDamage(null, Vector3.zero, 100);
		EngineHost.Step();
		Assert.Equal(10, delivered.hp);
		Assert.True(burnt == null);
		Assert.Equal(new[] { "OnChickenDestroyed" }, level.got);
	}

	// J42: the bomb's music changes after it is dispensed and once it is past z 15; in the zone a
	// loose bomb floats free in z (a beamed one is left to the beam), leaving snaps it back to z 0;
	// destroyed, it breaks the giant shield.
	[Fact]
	public void GiantShieldBomb_FloatsInTheZone_AndBreaksTheShield() {
		MessageLog level = BootScenes.Make("GamePlayManagement", null, false).AddComponent<MessageLog>();
		level.gameObject.AddComponent<GamePlayManagement>();
		level.gameObject.SetActive(true);
		GameObject bomb = Carryable("Big Bomb", go => {
			go.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionZ;
			go.AddComponent<EntityStats>();
			go.AddComponent<BigBombForGiantShield>();
		});
		BigBombForGiantShieldTrigger zone = BootScenes.Add<BigBombForGiantShieldTrigger>("Giant Shield Zone", null);
		Rigidbody body = bomb.GetComponent<Rigidbody>();
		EngineHost.RunFor(2.1f);
		Assert.Equal("Level Vulcant 3 - Building - Soda Machine/Dispense", MasterAudio.played.Single());
		Assert.True(Logged("TriggerPlaylistClip PlaylistController - Level Music/Music/Death Trap Suspense"));

		bomb.SendMessage("OnPickedUp");
		zone.SendMessage("OnTriggerStay", bomb.GetComponent<Collider>());
		Assert.True(body.useGravity);
		bomb.SendMessage("OnGotReleased");
		zone.SendMessage("OnTriggerStay", bomb.GetComponent<Collider>());
		Assert.False(body.useGravity);
		Assert.Equal(RigidbodyConstraints.None, body.constraints);
		bomb.transform.position = new Vector3(3, 2, 16);
		EngineHost.RunFor(0.1f);
		Assert.Single(EngineHost.logs, line => line.Contains("Music/Death Trap Ending"));
		zone.SendMessage("OnTriggerExit", bomb.GetComponent<Collider>());
		Assert.True(body.useGravity);
		Assert.Equal(new Vector3(3, 2, 0), bomb.transform.position);

		bomb.GetComponent<EntityStats>().ServerApplyDamage(null, Vector3.zero, 100);
		Assert.Equal(new[] { "OnDestroyGiantShield" }, level.got);
	}

	// J43: a rock hitting the table faster than breakVelocity breaks it once (explosion, screen off,
	// sparks on, event); conveyor items and scenery tanks move at their velocity and go after their
	// time to live; the engine door swings open and shut; the Awake helpers wrap the children's
	// boxes, switch the terrain collider off and the renderer on; only one persistent copy is kept.
	[Fact]
	public void BreakableTable_MovingProps_AndAwakeHelpers() {
		int smashed = 0;
		GameObject tableObject = BootScenes.Make("Table", null, false);
		BreakableTableController table = tableObject.AddComponent<BreakableTableController>();
		table.screen = BootScenes.Make("Screen", tableObject.transform);
		table.sparks = BootScenes.Make("Sparks", tableObject.transform, false);
		table.explosionParticlesPrefab = LocalHost.Prefab("Table Explosion", p => { });
		table.OnSmashedServer = new UnityEvent();
		table.OnSmashedServer.AddListener(() => smashed++);
		Collider tableCollider = tableObject.AddComponent<BoxCollider>();
		tableObject.SetActive(true);
		SmashyRock rock = BootScenes.Add<SmashyRock>("Rock", null);
		foreach (Vector3 speed in new[] { new Vector3(3, 0, 0), new Vector3(3, 1, 0), new Vector3(5, 0, 0) }) {
			rock.SendMessage("OnCollisionEnter", new Collision(tableCollider, Vector3.zero, Vector3.left, speed));
		}
		Assert.Equal(1, smashed);
		Assert.False(table.screen.activeSelf);
		Assert.True(table.sparks.activeSelf);
		Assert.Single(Object.FindObjectsOfType<GameObject>(), go => go.name == "Table Explosion(Clone)");

		ConveyorController item = BootScenes.Add<ConveyorController>("Item", null);
		item.velocity = new Vector3(2, 0, 0);
		item.timeToLive = 1f;
		GameObject tank = BootScenes.Make("Scenery Tank", null, false);
		tank.AddComponent<Rigidbody>();
		VulcantSceneryTankMover mover = tank.AddComponent<VulcantSceneryTankMover>();
		mover.velocity = new Vector3(0, 0, -4);
		mover.timeToLive = 1f;
		tank.SetActive(true);
		GameObject door = BootScenes.Make("Engine Door", null, false);
		SuperTankEngineDoor engineDoor = door.AddComponent<SuperTankEngineDoor>();
		engineDoor.targetTransform = BootScenes.Make("Open Door").transform;
		engineDoor.targetTransform.rotation = Quaternion.Euler(0, 90, 0);
		engineDoor.speed = 180f;
		door.SetActive(true);
		EngineHost.RunFor(0.5f);
		Assert.Equal(1f, item.transform.position.x, 1);
		Assert.Equal(-2f, tank.transform.position.z, 1);
		engineDoor.Open();
		EngineHost.RunFor(0.6f);
		Assert.True(item == null && mover == null);
		Assert.True(Quaternion.Angle(door.transform.rotation, engineDoor.targetTransform.rotation) < 0.1f);
		engineDoor.Close();
		EngineHost.RunFor(0.6f);
		Assert.True(Quaternion.Angle(door.transform.rotation, Quaternion.identity) < 0.1f);

		GameObject wrapper = BootScenes.Make("Wrapper", null, false);
		BoxCollider wrap = wrapper.AddComponent<BoxCollider>();
		BootScenes.Make("Left", wrapper.transform).AddComponent<BoxCollider>();
		BootScenes.Make("Right", wrapper.transform).AddComponent<BoxCollider>().center = new Vector3(4, 0, 0);
		wrapper.AddComponent<TerrainCollider>();
		wrapper.AddComponent<DisableTerrainColliderAtRuntime>();
		wrapper.AddComponent<MeshRenderer>().enabled = false;
		wrapper.AddComponent<ActivateRendererOnAwake>();
		wrapper.AddComponent<WrapColliderAroundChildrenColliders>();
		wrapper.SetActive(true);
		Assert.Equal(new Vector3(7, 3, 3), wrap.size);
		Assert.Equal(new Vector3(2, 0, 0), wrap.center);
		Assert.False(wrapper.GetComponent<TerrainCollider>().enabled);
		Assert.True(wrapper.GetComponent<MeshRenderer>().enabled);

		BootScenes.Add<DontDestroyMeOnLoad>("Music Player", null);
		BootScenes.Add<DontDestroyMeOnLoad>("Music Player", null);
		EngineHost.Step();
		Assert.Single(Object.FindObjectsOfType<DontDestroyMeOnLoad>());
	}

	// J44: a body spinning past its threshold plays its sound at most once per interval, a slower
	// one never; a sudden change of velocity plays the knock sound once per second; an animation
	// event plays its variation.
	[Fact]
	public void SoundsOnSpinAccelerationAndAnimationEvents() {
		GameObject wheel = BootScenes.Make("Wheel", null, false);
		Rigidbody wheelBody = wheel.AddComponent<Rigidbody>();
		PlaySoundOnAngularVelocity spin = wheel.AddComponent<PlaySoundOnAngularVelocity>();
		spin.soundGroup = "Prop - Spin";
		spin.soundVariation = string.Empty;
		GameObject crate = BootScenes.Make("Crate", null, false);
		Rigidbody crateBody = crate.AddComponent<Rigidbody>();
		PlaySoundOnLinearAcceleration knock = crate.AddComponent<PlaySoundOnLinearAcceleration>();
		knock.soundGroup = "Prop - Knock";
		knock.soundVariation = "Hit";
		wheel.SetActive(true);
		crate.SetActive(true);
		EngineHost.RunFor(1f);
		Assert.Empty(MasterAudio.played);

		wheelBody.angularVelocity = new Vector3(0, 0, 5);
		EngineHost.RunFor(1f);
		Assert.Empty(MasterAudio.played);
		wheelBody.angularVelocity = new Vector3(0, 0, 25);
		EngineHost.RunFor(1f);
		Assert.InRange(MasterAudio.played.Count(s => s == "Prop - Spin"), 2, 3);
		crateBody.velocity = new Vector3(10, 0, 0);
		EngineHost.RunFor(0.1f);
		crateBody.velocity = Vector3.zero;
		EngineHost.RunFor(0.1f);
		Assert.Single(MasterAudio.played, s => s == "Prop - Knock/Hit");

		AnimationEventPlaySound robot = BootScenes.Add<AnimationEventPlaySound>("Robot", null);
		robot.soundGroup = "Robot";
		robot.SendMessage("PlaySound", "Step 2");
		Assert.Equal("Robot/Step 2", MasterAudio.played.Last());
	}
}
