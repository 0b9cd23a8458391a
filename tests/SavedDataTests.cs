/*
 * Covers the saved profile held by GameManagement: a fresh profile from the catalogue, saving to
 * SavedData.bin under dataPath and loading it back, per-ship weapon slots, stars and fastest times
 * by difficulty, unlocking and locking everything, the scene unlock chain and giving a common hat.
 * Tests reload with SavedData.Load() to prove a change reached the file, not only the in-memory
 * profile. TestLevel supplies hat and cigar prefabs and a minimal local player so a given hat has
 * a body to be worn on.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// Pieces of a level scene the profile and debug tests need: hat and cigar models, and a local
/// player on "Scene Management".
/// </summary>
static class TestLevel {
	/// <summary>
	/// Gives prefabs only to hat 1 and cigar 0; hat 1 is the one the common-hat test expects to be
	/// given.
	/// </summary>
	public static void GiveHatPrefabs(GameManagement gm) {
		gm.hatInfos[1].prefab = EngineHost.MakePrefab(new GameObject("Beret Model"));
		gm.cigarInfos[0].prefab = EngineHost.MakePrefab(new GameObject("Cigar Model"));
	}

	/// <summary>
	/// Builds the player inactive so the body's hat and cigar mounts are wired before
	/// HelicopterController starts, then registers it as localPlayer on a new Scene Management
	/// object that has no teams or markers.
	/// </summary>
	public static HelicopterController LocalPlayer() {
		GameObject player = BootScenes.Make("Player", null, false);
		player.AddComponent<EntityStats>().team = 1;
		player.AddComponent<Rigidbody>();
		HelicopterBody body = BootScenes.Add<HelicopterBody>("Body", player.transform);
		body.hatTransform = BootScenes.Make("Hat", body.transform).transform;
		body.cigarTransform = BootScenes.Make("Cigar", body.transform).transform;
		HelicopterController controller = player.AddComponent<HelicopterController>();
		player.SetActive(true);
		SceneManagement sceneManagement = BootScenes.Add<SceneManagement>("Scene Management", null);
		sceneManagement.localPlayer = controller;
		return controller;
	}
}

public class SavedDataTests : GameTest {
	// J16: no file gives a fresh profile from the catalogue; Save writes an encrypted file that
	// Load reads back; a damaged file throws.
	[Fact]
	public void FreshProfile_SaveAndLoadRoundTrip() {
		GameManagement gm = BootGame();
		SavedData data = gm.savedData;
		Assert.Equal("Soldier", data.name);
		Assert.Equal("Soldier", data.chosenAvatarResourceName);
		// A fresh profile has unlocked and seen only item 0, and ship 1's blaster slots hold only
		// 0.
		Assert.Equal(new[] { 0 }, data.shipIDsUnlocked);
		Assert.Equal(new[] { 0 }, data.hatIDsSeen);
		Assert.Equal(new[] { 0 }, data.shipIDToChosenBlasterIDs[1]);

		data.name = "Ace Pilot";
		// Arguments are ship, slot and ID: slot 1 of ship 1 gets rocket 1, read back as {0, 1}.
		data.SetRocketID(1, 1, 1);
		data.GetOrAddSceneSavedData("COII Tutorial").completed = true;
		data.Save();
		string path = Path.Combine(dataPath, "SavedData.bin");
		// The saved name must not appear in the file's raw text.
		Assert.DoesNotContain("Ace Pilot", File.ReadAllText(path));

		SavedData loaded = SavedData.Load();
		Assert.Equal("Ace Pilot", loaded.name);
		Assert.Equal(new[] { 0, 1 }, loaded.GetRocketIDs(1));
		Assert.True(loaded.GetSceneCompleted("COII Tutorial"));
		Assert.Equal(1, loaded.versionNumber);

		// Overwriting the file with plain text makes Load throw.
		File.WriteAllText(path, "not a save");
		Assert.ThrowsAny<Exception>(() => SavedData.Load());
	}

	// J17: per-ship slots: a stored default, padding with -1, out-of-range reads and a refused
	// negative slot.
	[Fact]
	public void WeaponSlots_PadDefaultAndReject() {
		SavedData data = BootGame().savedData;
		// Reading an unknown ship stores the default {0} as well as returning it, as ContainsKey
		// shows.
		Assert.Equal(new[] { 0 }, data.GetBlasterIDs(7));
		Assert.True(data.shipIDToChosenBlasterIDs.ContainsKey(7));
		// Worked example: setting slot 3 of ship 1 pads slots 1 and 2 with -1, giving {0, -1, -1,
		// 1}; slot 4 lies past the end and reads -1.
		data.SetBlasterID(1, 3, 1);
		Assert.Equal(new[] { 0, -1, -1, 1 }, data.GetBlasterIDs(1));
		Assert.Equal(-1, data.GetBlasterID(1, 4));
		data.SetRocketID(1, 2, 1);
		Assert.Equal(new[] { 0, -1, 1 }, data.GetRocketIDs(1));
		data.SetBombID(0, 1, 1);
		Assert.Equal(1, data.GetBombID(0, 1));
		// A negative slot reads -1, and writing one is refused with an error log rather than an
		// exception.
		Assert.Equal(-1, data.GetBombID(0, -1));
		data.SetBombID(0, -1, 1);
		Assert.True(Logged("[Error] Trying to index below 0"));
	}

	// J18: stars of the active scene, Casual keeps only "win", every star gives the Beanie, and
	// fastest times are kept on Normal only.
	[Fact]
	public void Stars_FastestTimes_AndDifficulty() {
		SavedData data = BootGame().savedData;
		// Calls without a scene name use the active scene, so an empty scene is registered and
		// loaded first.
		EngineHost.RegisterScene("COII Level 1", () => { });
		SceneManager.LoadScene("COII Level 1");
		EngineHost.Step();

		// On Casual the speedRun star is dropped and only win is kept, and a completion time is
		// not recorded, so the best stays "--".
		data.SetDifficulty(SavedData.GameDifficulty.Casual);
		Assert.Equal("Casual", data.GetDifficultyDescription());
		data.AddStarKeyAchieved("speedRun");
		data.AddStarKeyAchieved("win");
		Assert.False(data.IsStarKeyAchieved("speedRun"));
		Assert.True(data.IsStarKeyAchieved("win"));
		Assert.True(Logged("STAR ACHIEVED! (win)"));
		data.SetSceneCompleted(20f);
		Assert.Equal("--", data.GetSceneFastestTimeString("COII Level 1"));

		data.SetDifficulty(SavedData.GameDifficulty.Normal);
		// On Normal the time is kept, shown with three decimals and an "s", and flagged for
		// upload.
		data.SetSceneCompleted(12.345f);
		Assert.Equal("12.345s", data.GetSceneFastestTimeString("COII Level 1"));
		Assert.True(data.uploadNewTimings);
		// Achieving every star of every single-player scene awards the Beanie, hat 10; the third
		// argument names the scene.
		foreach (SceneInfo scene in GameManagement.GetInstance().singleplayerSceneInfos) {
			foreach (StarInfo star in scene.stars) {
				data.AddStarKeyAchieved(star.key, true, scene.sceneName);
			}
		}
		Assert.True(Logged("Beanie awarded!"));
		Assert.Contains(10, data.hatIDsUnlocked);
		// Load shows the stars were saved.
		Assert.True(SavedData.Load().IsStarKeyAchieved("COII Tutorial", "speedRun"));

		data.ClearAllStarKeysAchieved();
		Assert.False(data.IsStarKeyAchieved("win"));
	}

	// J19: unlocking everything raises the unseen counts (hidden ships excepted); locking rebuilds
	// the starting unlocks; levels are marked completed and locked again.
	[Fact]
	public void UnlockAndLockAll_AndUnseenCounts() {
		SavedData data = BootGame().savedData;
		Assert.Equal(0, data.CountOfUnseenThings());
		data.GetOrAddSceneSavedData("COII Level 2").started = true;

		// After unlocking everything no ships count as unseen, since hidden ships are left out,
		// while 2 hats do and 5 things in all.
		data.UnlockAllItems();
		data.UnlockAllLevels();
		Assert.Equal(0, data.CountOfUnseenShips());
		Assert.Equal(2, data.CountOfUnseenHats());
		Assert.Equal(5, data.CountOfUnseenThings());
		Assert.True(data.allPlanetsUnlocked);
		// Unlocking levels marks them completed and clears their started flag.
		Assert.True(data.GetSceneCompleted("COII Level 2"));
		Assert.False(data.GetSceneStarted("COII Level 2"));

		// A seen hat and a found-hat record are added so locking can be shown to clear them.
		data.hatIDsSeen.AddLast(1);
		data.scenesWhereAHatWasFound["COII Level 1"] = "1";
		data.LockAllItems();
		data.LockAllLevels();
		Assert.Equal(new[] { 0 }, data.hatIDsUnlocked);
		Assert.Empty(data.scenesWhereAHatWasFound);
		Assert.Equal(0, data.CountOfUnseenThings());
		Assert.False(data.GetSceneCompleted("COII Level 2"));
		// Load shows the locked state was saved.
		Assert.Equal(new[] { 0 }, SavedData.Load().blasterIDsUnlocked);
	}

	// J20: the unlock chain from the tutorial, the next scene, and catalogue lookups.
	[Fact]
	public void SceneChain_AndCatalogueLookups() {
		GameManagement gm = BootGame();
		Assert.True(gm.IsSceneUnlocked("COII Tutorial"));
		Assert.True(gm.IsSceneUnlocked("Multiplayer Level - Bomb Delivery"));
		// Level 1 stays locked until the tutorial is completed; a started Level 2 counts as
		// unlocked.
		Assert.False(gm.IsSceneUnlocked("COII Level 1"));
		Assert.Equal("COII Tutorial", gm.GetFarthestCompletedScene().sceneName);

		gm.savedData.GetOrAddSceneSavedData("COII Tutorial").completed = true;
		gm.savedData.GetOrAddSceneSavedData("COII Level 2").started = true;
		Assert.True(gm.IsSceneUnlocked("COII Level 1"));
		Assert.True(gm.IsSceneUnlocked("COII Level 2"));
		// A started scene counts as reached, so Level 2 is the farthest even though only the
		// tutorial is completed.
		Assert.Equal("COII Level 2", gm.GetFarthestCompletedScene().sceneName);

		EngineHost.RegisterScene("COII Level 1", () => { });
		SceneManager.LoadScene("COII Level 1");
		EngineHost.Step();
		// Next and current scene are resolved from the active scene.
		Assert.Equal("COII Level 2", gm.GetNextSceneInfo().sceneName);
		Assert.Equal("COII Level 1", gm.GetCurrentSceneInfo().sceneName);

		// Unknown IDs and names give null rather than throwing.
		Assert.Null(gm.GetShipInfo(-1));
		Assert.Equal("Gunship", gm.GetShipInfo(1).name);
		Assert.Equal("Beanie", gm.GetHatInfo(10).name);
		Assert.Null(gm.GetBlasterInfo(5));
		Assert.Null(gm.SceneNameToSceneInfo("Nowhere"));
		// SetName returns the name cut to 10 characters and saves it.
		Assert.Equal("Helicopter", gm.SetName("Helicopter1"));
		Assert.Equal("Helicopter", SavedData.Load().name);
	}

	// J21: a random locked common hat is given and saved; Equip wears it; with none left it says so.
	[Fact]
	public void CommonHat_GivenEquippedThenExhausted() {
		GameManagement gm = BootGame();
		TestLevel.GiveHatPrefabs(gm);
		HelicopterController player = TestLevel.LocalPlayer();

		// Hat 1 is given and its ID returned; the modal names it and offers Equip.
		Assert.Equal(1, gm.GiveCommonHat());
		Assert.Contains(1, SavedData.Load().hatIDsUnlocked);
		Assert.Equal("You found a hat! The Beret. Use it wisely.", gm.achievementModal.bodyTextUI.text);
		Assert.Equal("Equip", gm.achievementModal.buttonText.text);
		// Equip saves the chosen hat and puts one model under the local player's hat mount.
		gm.achievementModal.ButtonTapped();
		Assert.Equal(1, SavedData.Load().chosenHatID);
		Assert.Equal(1, player.GetComponentInChildren<HelicopterBody>().hatTransform.childCount);

		// With no locked common hat left, -1 is returned and the modal says so.
		Assert.Equal(-1, gm.GiveCommonHat());
		Assert.StartsWith("You achieved hatness", gm.achievementModal.bodyTextUI.text);
	}
}
