using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Runs the "Campaign Level Selection" screen: the campaign levels by planet, each started offline
/// when it is unlocked. The scene also holds a CampaignLevelSelectionState, which keeps itself
/// across the missions and tells this screen which level was just played.
/// </summary>
public class CampaignLevelSelectionSceneController : MonoBehaviour {

	public CampaignSetupController campaignSetupController;
	public ScrollRect levelListScrollRect;
	public GameObject planetHeaderPrefab;
	public GameObject levelListItemPrefab;
	/// <summary>
	/// Vulcant's giant shield on the map, if the scene has one; hidden once it was turned off.
	/// </summary>
	public GameObject giantShield;

	RectTransform contentPanel;

	/// <summary>
	/// If the persistent multiplayer object is missing, this scene was opened directly, so the
	/// pre-entry scene loads instead.
	/// </summary>
	void Awake() {
		if (!GameObject.Find("Multiplayer Management")) {
			Debug.Log("Loading game pre entry");
			SceneManager.LoadScene("Game Pre Entry");
			return;
		}
		this.contentPanel = this.levelListScrollRect.transform.Find("Viewport").Find("Content").GetComponent<RectTransform>();
	}

	void Start() {
		GameManagement gameManagement = GameManagement.GetInstance();
		CampaignLevelSelectionState state = CampaignLevelSelectionState.GetInstance();
		string sceneToShow = string.IsNullOrEmpty(state.justPlayingScene) ? gameManagement.GetFarthestCompletedScene().sceneName : state.justPlayingScene;
		Debug.Log("Campaign level selection at " + sceneToShow + (state.justWon ? " (just won)" : state.justLost ? " (just lost)" : string.Empty));
		state.justWon = false;
		state.justLost = false;
		SceneListItem itemToShow = null;

		// Planets in the order they first appear, each with its levels in levelInPlanet order.
		foreach (IGrouping<string, SceneInfo> planet in gameManagement.singleplayerSceneInfos.Where(si => si.isPlayable).GroupBy(si => si.planetName)) {
			GameObject header = Instantiate(this.planetHeaderPrefab);
			header.GetComponent<HostListHeader>().Init(planet.Key);
			this.AddToList(header);
			bool firstOfPlanet = true;
			foreach (SceneInfo si in planet.OrderBy(si => si.levelInPlanet)) {
				// The galaxy purchase opens the first level of every planet; the rest follow the
				// completion chain.
				bool unlocked = gameManagement.IsSceneUnlocked(si.sceneName) || (firstOfPlanet && gameManagement.savedData.allPlanetsUnlocked);
				int starsHeld = si.stars.Count(star => gameManagement.savedData.IsStarKeyAchieved(si.sceneName, star.key));
				GameObject itemObject = Instantiate(this.levelListItemPrefab);
				SceneListItem item = itemObject.GetComponent<SceneListItem>();
				item.Init(this, si.sceneName, DialogManager.GetInstance().GetConversation(si, "locationName"), starsHeld + " of " + si.stars.Length, gameManagement.savedData.GetSceneFastestTimeString(si.sceneName), unlocked);
				this.AddToList(itemObject);
				if (si.sceneName == sceneToShow) {
					itemToShow = item;
				}
				firstOfPlanet = false;
			}
		}
		if (itemToShow != null) {
			itemToShow.Select();
			this.SnapTo(itemToShow.GetComponent<RectTransform>());
		}

		if (this.giantShield != null) {
			this.giantShield.SetActive(!state.turnOffGiantShield);
		}

		if (gameManagement.savedData.firstTimeInCampaignScreen) {
			gameManagement.savedData.firstTimeInCampaignScreen = false;
			gameManagement.savedData.Save();
			this.OpenCampaignSetup(true);
		}
		gameManagement.HideLoadingScreen();
	}

	void AddToList(GameObject item) {
		item.transform.SetParent(this.contentPanel, false);
		// The scale is reset to one so the canvas scaling does not shrink the new item.
		item.transform.localScale = Vector3.one;
	}

	void SnapTo(RectTransform target) {
		Canvas.ForceUpdateCanvases();
		this.contentPanel.anchoredPosition =
			(Vector2)this.levelListScrollRect.transform.InverseTransformPoint(this.contentPanel.position)
				- (Vector2)this.levelListScrollRect.transform.InverseTransformPoint(target.position)
				+ new Vector2(target.rect.width, 0);
	}

	void OpenCampaignSetup(bool firstTime) {
		this.campaignSetupController.firstTime = firstTime;
		this.campaignSetupController.gameObject.SetActive(true);
	}

	public void OnLevelTapped(SceneListItem item) {
		if (item.isLocked) {
			Debug.Log("Level " + item.sceneName + " is locked");
			return;
		}
		GameManagement.GetInstance().ShowQuickLoadingScreen();
		MultiplayerManagement.GetInstance().StartOfflineMatch(item.sceneName);
	}

	//Triggered by UI
	public void OnSettings() {
		this.OpenCampaignSetup(false);
	}

	//Triggered by UI
	public void OnSetup() {
		GameManagement.GetInstance().setupExitGoesToScene = "Campaign Level Selection";
		GameManagement.GetInstance().ShowQuickLoadingScreen();
		SceneManager.LoadScene("Setup");
	}

	//Triggered by UI
	public void OnBack() {
		GameManagement.GetInstance().ShowQuickLoadingScreen();
		SceneManager.LoadScene("Game Entry");
	}
}
