using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class SyncAndDetectionTests : LevelTest {
	// J37: on a host, the server's fade-out reaches the client through the SyncVar hook and fades
	// the material over timeToFade, then hides the renderer (a fade-in shows it again); the renderer
	// state switches the renderer and the object; the collider state switches the collider; the
	// alert light shows red, then green once turned on.
	[Fact]
	public void ServerSetStates_AreSeenOnTheHost() {
		LocalHost.Start();
		NetworkFadeControl fade = LocalHost.Spawn("Fade", Vector3.zero, go => {
			go.AddComponent<MeshRenderer>();
			go.AddComponent<NetworkFadeControl>();
		}).GetComponent<NetworkFadeControl>();
		NetworkRendererControl shown = LocalHost.Spawn("Shown", Vector3.zero, go => {
			go.AddComponent<MeshRenderer>();
			go.AddComponent<NetworkRendererControl>().setEnableDisable = true;
		}).GetComponent<NetworkRendererControl>();
		NetworkColliderControl solid = LocalHost.Spawn("Solid", Vector3.zero, go => {
			go.AddComponent<BoxCollider>();
			go.AddComponent<NetworkColliderControl>();
		}).GetComponent<NetworkColliderControl>();
		AlertLightController alert = LocalHost.Spawn("Alert", Vector3.zero, go => {
			BootScenes.Make("Green", go.transform);
			BootScenes.Make("Red", go.transform);
			go.AddComponent<AlertLightController>();
		}).GetComponent<AlertLightController>();
		EngineHost.Step();
		MeshRenderer fadeRenderer = fade.GetComponent<MeshRenderer>();

		fade.SetFadeState(false);
		EngineHost.RunFor(0.1f);
		Assert.InRange(fadeRenderer.material.color.a, 0.1f, 0.9f);
		EngineHost.RunFor(0.3f);
		Assert.Equal(0f, fadeRenderer.material.color.a);
		Assert.False(fadeRenderer.enabled);
		fade.SetFadeState(true);
		EngineHost.RunFor(0.4f);
		Assert.True(fadeRenderer.enabled);
		Assert.Equal(1f, fadeRenderer.material.color.a);

		shown.SetRendererState(false);
		Assert.False(shown.GetComponent<MeshRenderer>().enabled || shown.gameObject.activeSelf);
		shown.SetRendererState(true);
		Assert.True(shown.GetComponent<MeshRenderer>().enabled && shown.gameObject.activeSelf);

		solid.SetColliderState(false);
		Assert.False(solid.GetComponent<Collider>().enabled);

		Assert.True(alert.transform.Find("Red").gameObject.activeSelf);
		Assert.False(alert.transform.Find("Green").gameObject.activeSelf);
		alert.TurnOn();
		Assert.True(alert.transform.Find("Green").gameObject.activeSelf);
		Assert.False(alert.transform.Find("Red").gameObject.activeSelf);
	}

	// J38: the detector keeps the entities that entered (through a stats proxy too), not its own
	// parent; it drops one that left and, at its next check, one that was switched off.
	[Fact]
	public void EntityDetection_TracksEntitiesInsideItsTrigger() {
		LocalHost.Start();
		EntityStats owner = LocalHost.Entity("Base", Vector3.zero, 1, 50);
		GameObject detectorObject = BootScenes.Make("Spawn Limiter", owner.transform);
		detectorObject.AddComponent<BoxCollider>().isTrigger = true;
		EntityDetection detector = detectorObject.AddComponent<EntityDetection>();
		EntityStats tank = LocalHost.Entity("Tank", Vector3.zero, 2, 50);
		EntityStats engineer = LocalHost.Entity("Engineer", Vector3.zero, 2, 50);
		GameObject engineerCollider = BootScenes.Make("Engineer Collider", engineer.transform);
		engineerCollider.AddComponent<EntityStatsProxy>().entityStats = engineer;
		EngineHost.Step();

		detector.SendMessage("OnTriggerEnter", owner.GetComponent<Collider>());
		detector.SendMessage("OnTriggerEnter", tank.GetComponent<Collider>());
		detector.SendMessage("OnTriggerEnter", engineerCollider.AddComponent<BoxCollider>());
		Assert.Equal(new[] { tank, engineer }, detector.GetVisible().ToArray());

		detector.SendMessage("OnTriggerExit", tank.GetComponent<Collider>());
		engineer.gameObject.SetActive(false);
		Assert.True(detector.Contains(engineer));
		EngineHost.RunFor(0.6f);
		Assert.Empty(detector.GetVisible());
	}

	// J38: in single player with disableUnseenEntities, the listed components run only while the
	// local player is within distance, set only when that changes; a name that is not there is
	// logged.
	[Fact]
	public void EnableOnlyWhenNear_EnablesComponentsNearTheLocalPlayer() {
		Play<NetworkBehaviorExtensions>("Culling Range");
		SceneManagement.GetInstance().disableUnseenEntities = true;
		GameObject prop = BootScenes.Make("Prop", null, false);
		prop.transform.position = SceneManagement.GetInstance().localPlayer.transform.position + new Vector3(10, 0, 0);
		MessageLog behaviour = prop.AddComponent<MessageLog>();
		behaviour.enabled = false;
		prop.AddComponent<EnableOnlyWhenNear>().componentsAffected = new[] { "MessageLog", "Rotor" };
		prop.SetActive(true);
		Assert.True(Logged("EnableOnlyWhenNear for Prop could not find component Rotor"));

		EngineHost.RunFor(2f);
		Assert.True(behaviour.enabled);
		behaviour.enabled = false; // another script's choice, while the distance keeps its side
		EngineHost.RunFor(1f);
		Assert.False(behaviour.enabled);
		behaviour.enabled = true;
		prop.transform.position += new Vector3(100, 0, 0);
		EngineHost.RunFor(1f);
		Assert.False(behaviour.enabled);
	}
}
