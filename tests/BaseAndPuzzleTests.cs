/*
 * Tests that drive the base, hacking station, shrink zone, buttons and keypad through the
 * simulated engine host. Each test builds its scene objects with BootScenes and LocalHost and
 * wires the components' UnityEvents to a local list. It then advances game time with
 * EngineHost.RunFor or Step and asserts on that list, on the sounds recorded in MasterAudio.played
 * and on object state. The Mover, Button and Pressed helpers are shared between tests, and Pressed
 * relies on how the Renderer stub hands out materials.
 */
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class BaseAndPuzzleTests : GameTest {
	// Moves between two waypoints: 0 at its start, 1 one unit below.
	static Mover Mover(string name, Transform parent) {
		// Created with false and left for the caller to activate, so the waypoints and speed are
		// in place before the Mover starts.
		GameObject go = BootScenes.Make(name, parent, false);
		Mover mover = go.AddComponent<Mover>();
		mover.waypoints = new[] { BootScenes.Make("Up", parent).transform, BootScenes.Make("Down", parent).transform };
		mover.waypoints[1].localPosition = Vector3.down;
		// The high speed makes the one-unit trip finish well within the short RunFor spans the
		// tests use, so positions can be checked right after.
		mover.speed = 100f;
		return mover;
	}

	// J31: credits build up to the cap; orders cost their price (a helicopter buys a life) and come
	// out first in, first out when the spawn area is clear, with the base's team and the door
	// opened; three bombings blow the base up, kill its units and tell the level each time.
	[Fact]
	public void TeamBase_CreditsOrdersLivesAndDestruction() {
		BootGame();
		LocalHost.Start();
		// The level object is created with false and activated only once MessageLog and
		// GamePlayManagement are both on it; MessageLog records the messages the level receives,
		// which the last assertion counts.
		MessageLog level = BootScenes.Make("GamePlayManagement", null, false).AddComponent<MessageLog>();
		level.gameObject.AddComponent<GamePlayManagement>();
		level.gameObject.SetActive(true);
		// Both prefabs carry EntityStats, so units spawned from them are exactly what
		// FindObjectsOfType<EntityStats> returns later.
		GameObject tank = LocalHost.Prefab("Tank", p => { p.AddComponent<UnityEngine.Networking.NetworkIdentity>(); p.AddComponent<EntityStats>(); });
		GameObject engineer = LocalHost.Prefab("Engineer", p => { p.AddComponent<UnityEngine.Networking.NetworkIdentity>(); p.AddComponent<EntityStats>(); });
		int destroyedClient = 0;
		EntityDetection limiter = null;
		BaseControl baseControl = LocalHost.Spawn("Base", Vector3.zero, go => {
			Transform field = BootScenes.Make("Force Field", go.transform).transform;
			BootScenes.Make("Force Field Mesh Front", field);
			BootScenes.Make("Force Field Mesh Back", field);
			BootScenes.Make("Smoke", go.transform, false);
			limiter = BootScenes.Add<EntityDetection>("Spawn Limiter", go.transform);
			// The spawn point sits at (5,0,0), and the first unit's position is asserted against
			// it.
			BootScenes.Make("SpawnTransform", go.transform).transform.position = new Vector3(5, 0, 0);
			BaseControl b = go.AddComponent<BaseControl>();
			b.NPCDestroyer = go.AddComponent<TriggerDestroyByType>();
			b.nukeTruckDetector = go.AddComponent<TriggerByType>();
			b.door = Mover("Door", go.transform);
			b.door.gameObject.SetActive(true);
			b.explosion = BootScenes.Add<ParticleSystem>("Explosion", go.transform);
			b.tankPrefab = tank;
			b.engineerPrefab = engineer;
			b.maxCredits = 12;
			b.creditsDepositAmount = 5;
			b.OnDestroyedClient = new UnityEvent();
			b.OnDestroyedClient.AddListener(() => destroyedClient++);
		}).GetComponent<BaseControl>();

		// Four seconds of deposits of 5 would pass 12, so an exact 12 shows the credits are
		// clamped at maxCredits rather than rounded to whole deposits.
		EngineHost.RunFor(4f);
		Assert.Equal(12, baseControl.credits);
		// With 70 credits, the four orders cost 60 in all and leave 10; the helicopter order shows
		// up as lives being 2 rather than as a queued unit.
		baseControl.credits = 70;
		foreach (BaseControl.Units unit in new[] { BaseControl.Units.Tank, BaseControl.Units.Engineer, BaseControl.Units.Helicopter, BaseControl.Units.Tank }) {
			baseControl.ServerOrderObject(unit);
		}
		Assert.Equal(10, baseControl.credits);
		Assert.Equal(2, baseControl.lives);
		// After 0.3 s only one unit exists, and it is the first order, a Tank, of the base's team,
		// at the spawn point.
		EngineHost.RunFor(0.3f);
		EntityStats first = Object.FindObjectsOfType<EntityStats>().Single();
		Assert.Equal("Tank(Clone)", first.name);
		Assert.Equal(1, first.team);
		Assert.Equal(new Vector3(5, 0, 0), first.transform.position);
		// The door Mover standing on its Down waypoint shows the base opened it for the spawn.
		Assert.Equal(Vector3.down, baseControl.door.transform.localPosition);
		// The spawn limiter is told the tank is inside its trigger, so the spawn area counts as
		// occupied and no second unit appears during the next 0.6 s.
		limiter.SendMessage("OnTriggerEnter", first.gameObject.AddComponent<BoxCollider>());
		EngineHost.RunFor(0.6f);
		Assert.Single(Object.FindObjectsOfType<EntityStats>());
		// Once the tank leaves, the queue resumes with the next order in line, the Engineer.
		limiter.SendMessage("OnTriggerExit", first.GetComponent<Collider>());
		EngineHost.RunFor(0.3f);
		Assert.Contains(Object.FindObjectsOfType<EntityStats>(), e => e.name == "Engineer(Clone)");

		// Two bombings leave the smoke off; only the third, which brings baseLives to 0, switches
		// on smoke and explosion and hides the force field.
		baseControl.OnBombed();
		baseControl.OnBombed();
		Assert.False(baseControl.transform.Find("Smoke").gameObject.activeSelf);
		baseControl.OnBombed();
		EngineHost.RunFor(0.1f);
		Assert.Equal(0, baseControl.baseLives);
		Assert.True(baseControl.transform.Find("Smoke").gameObject.activeSelf);
		Assert.False(baseControl.transform.Find("Force Field/Force Field Mesh Front").gameObject.activeSelf);
		Assert.True(baseControl.explosion.isPlaying);
		// The first tank's hp of 0 shows that destroying the base also killed its units.
		Assert.Equal(0, first.hp);
		Assert.Equal(1, destroyedClient);
		// The level receives one message per bombing, including the two that did not destroy the
		// base.
		Assert.Equal(3, level.got.Count(m => m == "OnBombDeliveredAgainstTeam"));
	}

	// J32: only a listed team's engineer starts the hacking (events on server and clients, the start
	// sound once however often it reports); a quarter second without reports stops it; a station
	// that cannot be hacked ignores engineers.
	[Fact]
	public void EngineerStation_HackingStartsAndStops() {
		LocalHost.Start();
		List<string> events = new List<string>();
		// The local start and stop events get no listeners, and neither does the server stop
		// event, so a stop adds only one "stopped" entry.
		EngineerStation station = LocalHost.Spawn("Station", Vector3.zero, go => {
			EngineerStation s = go.AddComponent<EngineerStation>();
			s.teamsWhoCanHackMe = new[] { 2 };
			s.OnStartedBeingHacked = new UnityEvent();
			s.OnStartedBeingHacked.AddListener(() => events.Add("started"));
			s.OnStoppedBeingHacked = new UnityEvent();
			s.OnStoppedBeingHacked.AddListener(() => events.Add("stopped"));
			s.OnStartedBeingHackedLocal = new UnityEvent();
			s.OnStoppedBeingHackedLocal = new UnityEvent();
			s.OnStartedBeingHackedServer = new HackingUnityEvent();
			s.OnStartedBeingHackedServer.AddListener((engineer, hacked) => events.Add("server started " + hacked.name + " by " + (engineer == null ? "nobody" : engineer.name)));
			s.OnStoppedBeingHackedServer = new HackingUnityEvent();
		}).GetComponent<EngineerStation>();
		// The engineer object is never activated; it only carries its team and name into
		// OnBeingHacked.
		npc_engineer Engineer(int team) {
			GameObject go = BootScenes.Make("Engineer " + team, null, false);
			go.AddComponent<EntityStats>().team = team;
			return go.AddComponent<npc_engineer>();
		}
		// Calls OnBeingHacked once per 1/60 s step, about 30 reports for half a second, to imitate
		// an engineer reporting every frame.
		void Hack(npc_engineer engineer, float seconds) {
			for (float t = 0; t < seconds; t += 1 / 60f) {
				station.OnBeingHacked(engineer);
				EngineHost.Step();
			}
		}

		// Team 1 is not in teamsWhoCanHackMe, so half a second of reports changes nothing.
		Hack(Engineer(1), 0.5f);
		Assert.Empty(events);
		Hack(Engineer(2), 0.5f);
		// About 30 reports from team 2 still give a single started pair and a single start sound.
		Assert.Equal(new[] { "started", "server started Station by Engineer 2" }, events);
		Assert.Equal(new[] { "Less Common - Building - Engineering Station/Start Being Hacked" }, MasterAudio.played);
		// 0.4 s with no reports is longer than the quarter-second timeout, so the station stops
		// being hacked.
		EngineHost.RunFor(0.4f);
		Assert.Equal("stopped", events.Last());
		Assert.Contains("Less Common - Building - Engineering Station/Stop Being Hacked", MasterAudio.played);

		station.SetCanBeHacked(false);
		Hack(Engineer(2), 0.5f);
		// The three entries are started, server started and stopped; the disabled station added
		// none.
		Assert.Equal(3, events.Count);
	}

	// J33: the zone shrinks an allowed entity of an allowed team (sound, particles, then the
	// shrunk event), refuses other types and teams, waits out its cooldown, then grows it back;
	// switched off it does nothing. The scenery colliders follow the local player's size.
	[Fact]
	public void ShrinkGrowZone_ShrinksAndGrowsAllowedEntities() {
		LocalHost.Start();
		List<string> events = new List<string>();
		GameObject trigger = null;
		ShrinkerGrowerController zone = LocalHost.Spawn("Shrinker", Vector3.zero, go => {
			trigger = BootScenes.Make("Trigger", go.transform);
			trigger.AddComponent<BoxCollider>().isTrigger = true;
			trigger.AddComponent<TriggerForwarder>();
			ShrinkerGrowerController z = go.AddComponent<ShrinkerGrowerController>();
			z.plasmaBeams = new LineRenderer[0];
			z.shrinkParticles = new[] { BootScenes.Add<ParticleSystem>("Shrink Particles", go.transform) };
			z.growParticles = new ParticleSystem[0];
			// The allowed type is matched by component name, so MessageLog is added only to the
			// shrinkables meant to pass the type check.
			z.allowedTypes = new[] { "MessageLog" };
			z.allowedTeams = new[] { 1 };
			z.OnShrunkHeliServer = new UnityEvent();
			z.OnShrunkHeliServer.AddListener(() => events.Add("shrunk"));
			z.OnGrewHeliServer = new UnityEvent();
			z.OnGrewHeliServer.AddListener(() => events.Add("grew"));
		}).GetComponent<ShrinkerGrowerController>();
		EntityStats Shrinkable(int team, bool allowedType) => LocalHost.Entity("Heli " + team + allowedType, Vector3.zero, team, 50, go => {
			go.AddComponent<Shrinkable>();
			if (allowedType) go.AddComponent<MessageLog>();
		});
		EntityStats heli = Shrinkable(1, true);
		EngineHost.RunFor(3f);

		// Team 2 fails the team check and the second object lacks MessageLog, so neither plays a
		// sound.
		trigger.SendMessage("OnTriggerEnter", Shrinkable(2, true).GetComponent<Collider>());
		trigger.SendMessage("OnTriggerEnter", Shrinkable(1, false).GetComponent<Collider>());
		Assert.Empty(MasterAudio.played);
		trigger.SendMessage("OnTriggerEnter", heli.GetComponent<Collider>());
		Assert.Equal(new[] { "Common - Effects/Shrinky Growy" }, MasterAudio.played);
		Assert.True(zone.shrinkParticles[0].isPlaying);
		// 0.9 s after entry the scale has reached 0.25 and the shrunk event has fired.
		EngineHost.RunFor(0.9f);
		Assert.Equal(0.25f, heli.transform.localScale.x, 3);
		Assert.Equal(new[] { "shrunk" }, events);
		// A stay reported 0.9 s after entry falls inside the cooldown, so nothing grows during the
		// next second.
		trigger.SendMessage("OnTriggerStay", heli.GetComponent<Collider>());
		EngineHost.RunFor(1f);
		Assert.Single(events);
		EngineHost.RunFor(1.2f);
		// This stay comes 3.1 s after the entry (0.9 + 1 + 1.2), past the cooldown, so the entity
		// grows back to scale 1 and "grew" fires.
		trigger.SendMessage("OnTriggerStay", heli.GetComponent<Collider>());
		EngineHost.RunFor(0.9f);
		Assert.Equal(1f, heli.transform.localScale.x, 3);
		Assert.Equal(new[] { "shrunk", "grew" }, events);
		// Switched off, the zone ignores a stay even after 3 s, and the event count stays at 2.
		zone.SetOn(false);
		EngineHost.RunFor(3f);
		trigger.SendMessage("OnTriggerStay", heli.GetComponent<Collider>());
		EngineHost.RunFor(1f);
		Assert.Equal(2, events.Count);

		GameObject scenery = BootScenes.Make("Shrunk Scenery", null, false);
		GameObject wall = BootScenes.Make("Wall", scenery.transform);
		wall.AddComponent<BoxCollider>();
		scenery.AddComponent<ShrinkerGrowerColliderController>();
		scenery.SetActive(true);
		// Passing false deactivates the scenery's collider child Wall, and passing true
		// reactivates it.
		ShrinkerGrowerColliderController.GetInstance().OnLocalPlayerGrowOrShrink(false);
		Assert.False(wall.activeSelf);
		ShrinkerGrowerColliderController.GetInstance().OnLocalPlayerGrowOrShrink(true);
		Assert.True(wall.activeSelf);
	}

	/// <summary>
	/// Spawns a button whose Body Mover gets a MeshRenderer; the normal and pressed materials are
	/// told apart by name, and the server events record "&lt;name&gt; pressed/unpressed".
	/// </summary>
	static ButtonController Button(string name, ButtonController.ButtonPressType type, List<string> events, ButtonController.ButtonState initial = ButtonController.ButtonState.NotPressed) {
		return LocalHost.Spawn(name, Vector3.zero, go => {
			Mover body = Mover("Body", go.transform);
			body.gameObject.AddComponent<MeshRenderer>();
			body.gameObject.SetActive(true);
			ButtonController b = go.AddComponent<ButtonController>();
			b.buttonPressType = type;
			b.initialButtonState = initial;
			b.momentaryLengthOfTime = 0.5f;
			b.normalMaterial = new Material(Shader.Find("Standard")) { name = "Normal" };
			b.pressedMaterial = new Material(Shader.Find("Standard")) { name = "Pressed" };
			b.OnPressedServer = new UnityEvent();
			b.OnPressedServer.AddListener(() => events.Add(name + " pressed"));
			b.OnUnpressedServer = new UnityEvent();
			b.OnUnpressedServer.AddListener(() => events.Add(name + " unpressed"));
			b.OnDynamicPressedServer = new ButtonPressedDynamicEvent();
		}).GetComponent<ButtonController>();
	}

	/// <summary>
	/// The reference comparison holds only after the button has assigned a material, because the
	/// Renderer stub returns an assigned material as is; reading it earlier creates a fresh copy
	/// that never equals pressedMaterial.
	/// </summary>
	static bool Pressed(ButtonController button) {
		Transform body = button.transform.Find("Body");
		return body.GetComponent<MeshRenderer>().material == button.pressedMaterial && body.localPosition == Vector3.down;
	}

	// J34: a momentary button springs back after its cooldown, press-and-stay and unpress-and-stay
	// stay put, a toggle flips at most once a second; the group grants access for the right order
	// and resets a second after a wrong press; the multi-trigger fires only with all objects inside.
	[Fact]
	public void Buttons_PressTypes_OrderedGroup_MultiTrigger() {
		LocalHost.Start();
		List<string> events = new List<string>();
		ButtonController momentary = Button("Momentary", ButtonController.ButtonPressType.MomentaryPress, events);
		ButtonController stay = Button("Stay", ButtonController.ButtonPressType.PressAndStay, events);
		ButtonController unpress = Button("Unpress", ButtonController.ButtonPressType.UnpressAndStay, events, ButtonController.ButtonState.Pressed);
		ButtonController toggle = Button("Toggle", ButtonController.ButtonPressType.ToggleAndStay, events);
		// The events and sounds from start-up, such as Unpress starting pressed, are cleared so
		// the lists below hold only the triggered presses.
		EngineHost.RunFor(1.1f);
		events.Clear();
		MasterAudio.played.Clear();

		// Toggle is triggered twice in the same frame; the second trigger falls inside its
		// one-second limit, so Toggle ends up pressed and logs only once.
		foreach (ButtonController button in new[] { momentary, stay, unpress, toggle, toggle }) {
			button.OnTrigger();
		}
		EngineHost.RunFor(0.8f);
		Assert.True(Pressed(momentary) && Pressed(stay) && !Pressed(unpress) && Pressed(toggle));
		Assert.Equal(new[] { "Momentary pressed", "Stay pressed", "Unpress unpressed", "Toggle pressed" }, events);
		Assert.Equal("Less Common - Building - Button/Press", MasterAudio.played[0]);
		// At 1.2 s, more than a second after its first flip, Toggle flips back; by 1.3 s Momentary
		// has sprung back while Stay remains pressed.
		EngineHost.RunFor(0.4f);
		toggle.OnTrigger();
		EngineHost.RunFor(0.1f);
		Assert.True(!Pressed(momentary) && Pressed(stay) && !Pressed(toggle));

		ButtonController[] buttons = { Button("A", ButtonController.ButtonPressType.PressAndStay, events), Button("B", ButtonController.ButtonPressType.PressAndStay, events) };
		GameObject groupObject = BootScenes.Make("Group", null, false);
		ButtonGroupController group = groupObject.AddComponent<ButtonGroupController>();
		group.buttonControllers = buttons;
		group.allButtonsPushedServer = new UnityEvent();
		group.allButtonsPushedServer.AddListener(() => events.Add("granted"));
		group.wrongButtonsPushedServer = new UnityEvent();
		group.wrongButtonsPushedServer.AddListener(() => events.Add("wrong"));
		foreach (ButtonController button in buttons) {
			// Each button reports its own presses to the group, which checks them against the
			// order of buttonControllers.
			button.OnDynamicPressedServer.AddListener(group.NotifyButtonPressed);
		}
		groupObject.SetActive(true);
		UnityEngine.Networking.NetworkServer.Spawn(groupObject);
		// Pressing B before A is wrong at once; 1.1 s later the group has reset B to unpressed.
		buttons[1].OnTrigger();
		Assert.Equal("wrong", events.Last());
		EngineHost.RunFor(1.1f);
		Assert.False(Pressed(buttons[1]));
		buttons[0].OnTrigger();
		buttons[1].OnTrigger();
		Assert.Equal("granted", events.Last());
		Assert.Contains("Common - Effects/Access Granted", MasterAudio.played);

		MultiTriggerController multi = BootScenes.Add<MultiTriggerController>("Multi Trigger", null);
		GameObject first = BootScenes.Make("First"), second = BootScenes.Make("Second");
		multi.gameObjectsRequired = new[] { first, second };
		multi.OnStartTriggeringServer = new UnityEvent();
		multi.OnStartTriggeringServer.AddListener(() => events.Add("all in"));
		multi.OnStopTriggeringServer = new UnityEvent();
		multi.OnStopTriggeringServer.AddListener(() => events.Add("one out"));
		// With only one of the two required objects inside, no event fires, so the last entry is
		// still "granted".
		multi.StartBeingTriggered(first);
		Assert.Equal("granted", events.Last());
		multi.StartBeingTriggered(second);
		Assert.Equal("all in", events.Last());
		multi.StopBeingTriggered(first);
		Assert.Equal("one out", events.Last());
	}

	// J35: the keypad shows the key characters, keeps the last four presses, accepts the right code
	// ("Login Granted") and refuses a wrong one; a code block shows its character.
	[Fact]
	public void DoorCodeKeypad_KeepsLastFour_ValidAndInvalid() {
		List<string> events = new List<string>();
		// The screen is created with false and activated only after its fields are set; the first
		// Step plays the Login Required voice.
		GameObject screen = BootScenes.Make("Code Screen", null, false);
		CodeScreenController keypad = screen.AddComponent<CodeScreenController>();
		keypad.codeField = BootScenes.Add<InputField>("Code", screen.transform);
		keypad.buttonTexts = Enumerable.Range(0, 9).Select(i => BootScenes.Add<Text>("Key " + i, screen.transform)).ToArray();
		keypad.OnCodeValid = new UnityEvent();
		keypad.OnCodeValid.AddListener(() => events.Add("valid"));
		keypad.OnCodeInvalid = new UnityEvent();
		keypad.OnCodeInvalid.AddListener(() => events.Add("invalid"));
		screen.SetActive(true);
		EngineHost.Step();
		Assert.Equal("Computer Voice/Login Required", MasterAudio.played[0]);

		// The key texts take the second string's characters in order, so key 3 shows '7'.
		keypad.SetCodeAndKeyCharacters("7A3Q", "A3Q7XYZ12");
		Assert.Equal("7", keypad.buttonTexts[3].text);
		// The keys pressed spell X, 7, A, 3, Q; only the last four presses are kept, so the field
		// reads "7A3Q".
		foreach (int key in new[] { 4, 3, 0, 1, 2 }) {
			keypad.CodeButtonPressed(keypad.buttonTexts[key]);
		}
		Assert.Equal("7A3Q", keypad.codeField.text);
		keypad.CodeAccepted();
		// After clearing, a lone "7" does not match the code, so CodeAccepted gives "invalid".
		keypad.ClearCode();
		keypad.CodeButtonPressed(keypad.buttonTexts[3]);
		keypad.CodeAccepted();
		Assert.Equal(new[] { "valid", "invalid" }, events);
		Assert.Contains("Computer Voice/Login Granted", MasterAudio.played);

		CodeBlockController block = BootScenes.Add<CodeBlockController>("Code Block", null);
		block.tmpCharacter = BootScenes.Add<TextMeshPro>("Character", block.transform);
		// SetCharacter writes the character into the block's TextMeshPro text.
		block.SetCharacter("Q");
		Assert.Equal("Q", block.tmpCharacter.text);
	}
}
