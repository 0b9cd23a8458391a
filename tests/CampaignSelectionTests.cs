/*
 * Walks the campaign level-selection screen end to end. The game boots with two extra Earth levels
 * and saved tutorial progress, and the screen opens from Game Entry. The test then reads the list,
 * taps a locked level and an unlocked one, and comes back after winning that match. The static
 * helpers look up the screen controller and its list items afresh on every call, because loading a
 * scene replaces those objects.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class CampaignSelectionTests : GameTest {
	static CampaignLevelSelectionSceneController Screen() {
		return Object.FindObjectOfType<CampaignLevelSelectionSceneController>();
	}

	static SceneListItem[] Items() {
		return Screen().levelListScrollRect.GetComponentsInChildren<SceneListItem>();
	}

	/// <summary>
	/// One bool per list item, in list order, true where the item's locked overlay is showing.
	/// </summary>
	static bool[] Locked() {
		return Items().Select(item => item.lockedUI.activeSelf).ToArray();
	}

	// J53-J73 start, J18-J20 progress, J13/J15 galaxy flag: Game Entry's campaign button opens the
	// screen; the first visit opens the setup once; levels by planet with their stars and time; a
	// locked level starts nothing; the galaxy opens a later planet's first level only; an unlocked
	// level starts its match, and the return after a win lands on it.
	[Fact]
	public void LevelSelection_FirstVisit_Locks_Galaxy_AndReturnAfterWin() {
		GameManagement gm = BootGame();
		Level.GiveDefaultHelicopter(gm);
		// Every shipped level is put on COII, then Earth levels 2 and 1 are appended in that
		// order. The expected list shows Earth Level 1 before 2, so the screen sorts by
		// levelInPlanet, not by array order.
		foreach (SceneInfo si in gm.singleplayerSceneInfos) {
			si.planetName = "COII";
		}
		gm.singleplayerSceneInfos = gm.singleplayerSceneInfos.Concat(new[] { 2, 1 }.Select(n => new SceneInfo {
			sceneName = "Earth Level " + n, scriptResourceName = "EarthLevel" + n + "Script", planetName = "Earth", levelInPlanet = n, stars = new StarInfo[0],
		})).ToArray();
		// Unlock chain: Earth 1 needs COII Level 2 and Earth 2 needs Earth 1, so neither opens
		// from the tutorial progress alone.
		gm.sceneToSceneCompletionRequired.Add("Earth Level 1", "COII Level 2");
		gm.sceneToSceneCompletionRequired.Add("Earth Level 2", "Earth Level 1");
		gm.savedData.hasShownIntro = true;
		// One star and 42.5 s on the tutorial show up as "1 of 2" and "42.500s"; an unplayed level
		// shows "0 of 2" and "--".
		gm.savedData.AddStarKeyAchieved("win", true, "COII Tutorial");
		gm.savedData.GetOrAddSceneSavedData("COII Tutorial").completed = true;
		gm.savedData.GetOrAddSceneSavedData("COII Tutorial").fastestTime = 42.5f;
		BootScenes.Register(true);
		Level.Register("COII Level 1");
		SceneManager.LoadScene("Game Entry");
		EngineHost.Step();

		GameEntrySceneController.GetInstance().StartSinglePlayerLevel();
		EngineHost.RunFor(0.1f);
		// The first visit opens the setup panel in first-time mode, and the saved flag is already
		// false, so later visits skip it.
		Assert.True(Screen().campaignSetupController.gameObject.activeSelf && Screen().campaignSetupController.firstTime);
		Assert.False(SavedData.Load().firstTimeInCampaignScreen);
		Assert.False(gm.loadingScreen.gameObject.activeSelf);
		Assert.Equal(new[] { "COII", "Earth" }, Screen().levelListScrollRect.GetComponentsInChildren<HostListHeader>().Select(header => header.titleUI.text));
		SceneListItem[] items = Items();
		Assert.Equal(new[] { "Training grounds, COII", "COII Level 1", "Second Moon Level 2", "Earth Level 1", "Earth Level 2" }, items.Select(item => item.locationNameUI.text));
		Assert.Equal(("1 of 2", "42.500s", "0 of 2", "--"), (items[0].starsUI.text, items[0].fastestTimeUI.text, items[1].starsUI.text, items[1].fastestTimeUI.text));
		Assert.Equal(new[] { false, false, true, true, true }, Locked());
		// The selection starts on COII Level 1, the first level not yet completed.
		Assert.True(items[1].selectionUI.activeSelf);

		// Tapping a locked item starts no match and leaves the selection scene active.
		items[2].OnTapped();
		EngineHost.Step();
		Assert.False(Logged("Starting offline match"));
		Assert.Equal("Campaign Level Selection", SceneManager.GetActiveScene().name);

		SROptions.Current.PurchaseGalaxy();
		items[1].OnTapped();
		Assert.True(gm.loadingScreen.gameObject.activeSelf);
		Assert.True(EngineHost.RunUntil(() => SceneManagement.GetInstance() != null && SceneManagement.GetInstance().localPlayer != null, 2f));
		Assert.Equal("COII Level 1", SceneManager.GetActiveScene().name);
		GamePlayManagement.GetInstance().OnGameOver(1);
		SceneManagement.GetInstance().singlePlayerPostMissionModal.OnSuccessQuitButtonTapped();
		EngineHost.RunFor(0.1f);

		Assert.Equal("Campaign Level Selection", SceneManager.GetActiveScene().name);
		Assert.False(Screen().campaignSetupController.gameObject.activeSelf);
		// After the win, the selection lands on the level just won and Second Moon unlocks. Earth
		// 1 is open only because of the galaxy purchase, and Earth 2 stays locked since Earth 1 is
		// unbeaten. The justWon flag is cleared once it has been used.
		Assert.Equal(new[] { false, true, false, false, false }, Items().Select(item => item.selectionUI.activeSelf));
		Assert.Equal(new[] { false, false, false, false, true }, Locked());
		Assert.True(Logged("Campaign level selection at COII Level 1 (just won)"));
		Assert.False(CampaignLevelSelectionState.GetInstance().justWon);
	}
}
