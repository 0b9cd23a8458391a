using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One level in the multiplayer level list, or in the campaign level selection; taps are passed
/// to its controller.
/// </summary>
public class SceneListItem : MonoBehaviour {

	// Private
	SceneListController sceneListController;
	CampaignLevelSelectionSceneController campaignController;

	// Public
	public Image sceneImageUI;
	/// <summary>
	/// Holds the exact scene name; the controller finds existing items by this text.
	/// </summary>
	public Text sceneNameUI;
	public Text locationNameUI;
	public Text gameTypeUI;
	public Text playersUI;
	public GameObject selectionUI;
	// Campaign levels only
	public Text starsUI;
	public Text fastestTimeUI;
	public GameObject lockedUI;

	[HideInInspector]
	public string sceneName;
	[HideInInspector]
	public bool isLocked;

	public void Init(SceneListController sceneListController, string sceneName, string locationName, string gameType, int leftPlayers, int rightPlayers) {
		// A missing thumbnail yields null and the image shows its default sprite.
		Sprite sceneImage = Resources.Load("Scene Thumbnails/" + sceneName, typeof(Sprite)) as Sprite;
		sceneImageUI.overrideSprite = sceneImage;
		sceneNameUI.text = sceneName;
		locationNameUI.text = locationName;
		gameTypeUI.text = gameType;
		// Shows the team sizes, e.g. "4 v 4".
		playersUI.text = string.Empty + leftPlayers + " v " + rightPlayers;
		this.sceneName = sceneName;
		this.sceneListController = sceneListController;
		// New or updated items start unselected.
		Deselect ();
	}

	/// <summary>
	/// A campaign level: its location, its stars held out of its stars, its fastest time, and a lock
	/// when it cannot be started.
	/// </summary>
	public void Init(CampaignLevelSelectionSceneController campaignController, string sceneName, string locationName, string stars, string fastestTime, bool unlocked) {
		locationNameUI.text = locationName;
		starsUI.text = stars;
		fastestTimeUI.text = fastestTime;
		lockedUI.SetActive(!unlocked);
		this.isLocked = !unlocked;
		this.sceneName = sceneName;
		this.campaignController = campaignController;
		Deselect ();
	}

	public void OnTapped() {
		if (campaignController != null) {
			campaignController.OnLevelTapped(this);
			return;
		}
		sceneListController.OnSelect(this);
	}

	public void Select() {
		selectionUI.SetActive(true);
	}

	public void Deselect() {
		selectionUI.SetActive(false);
	}
}
