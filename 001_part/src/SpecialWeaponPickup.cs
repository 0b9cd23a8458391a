/*
 * A pickup that hides itself at Start if its star is already achieved, or, on Normal difficulty,
 * if a hat was already found in this scene. On the server, when the local player's helicopter
 * touches it, it records the star, gives and saves a common hat if this scene has none recorded,
 * and destroys itself across the network.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SpecialWeaponPickup : NetworkBehaviour {

	// Use this for initialization
	void Start () {
		if (SceneManagement.GetInstance().IsStarAchieved("pickedUpSpecialWeapon")) {
			gameObject.SetActive(false);
		}
		SceneInfo sceneInfo = GameManagement.GetInstance().GetCurrentSceneInfo();
		if (GameManagement.GetInstance().savedData.gameDifficulty == SavedData.GameDifficulty.Normal &&
			GameManagement.GetInstance().savedData.scenesWhereAHatWasFound.ContainsKey(sceneInfo.sceneName)) {
			gameObject.SetActive(false);
		}
	}

	void OnTriggerEnter(Collider other) {
		OnTrigger(other);
	}

	/// <summary>
	/// Passed as the callback for the achievement modal.
	/// </summary>
	void DoNothing() {}

	void OnTrigger(Collider other) {
		if (!isServer) {
			return;
		}

		EntityStats es = EntityStats.Get(other.gameObject);
		if (es == null) {
			return;
		}

		HelicopterController heli = es.GetComponent<HelicopterController>();
		if (heli == null) {
			return;
		}
		// The comparison runs on the server, so only the helicopter that the server treats as its
		// local player can collect it.
		if (SceneManagement.GetInstance().localPlayer != heli) {
			return;
		}
		SceneInfo sceneInfo = GameManagement.GetInstance().GetCurrentSceneInfo();

		// This is computed before the star is recorded, so it reflects the state before this
		// pickup.
		bool difficultyEnough = GameManagement.GetInstance().savedData.gameDifficulty == SavedData.GameDifficulty.Normal && !SceneManagement.GetInstance().IsStarAchieved("pickedUpSpecialWeapon");
		bool hadHatAlready = GameManagement.GetInstance().savedData.scenesWhereAHatWasFound.ContainsKey(sceneInfo.sceneName);
		if (difficultyEnough && hadHatAlready) {
			GameManagement.GetInstance().ShowAchievementModal("You got the hat achievement! But already got the random hat :(", DoNothing);
		}
		SceneManagement.GetInstance().RecordStarAchieved("pickedUpSpecialWeapon");

		if (!hadHatAlready) {
			// The dictionary acts as a set with null values, and the hadHatAlready check stops Add
			// from seeing a duplicate key.
			GameManagement.GetInstance().savedData.scenesWhereAHatWasFound.Add(sceneInfo.sceneName, null);
			GameManagement.GetInstance().GiveCommonHat(true);
			GameManagement.GetInstance().savedData.Save();
		}


		NetworkServer.Destroy(gameObject);
	}
}
