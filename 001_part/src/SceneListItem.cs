using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One level in the multiplayer level list; taps are passed to its controller.
/// </summary>
public class SceneListItem : MonoBehaviour {

	// Private
	SceneListController sceneListController;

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

	[HideInInspector]
	public string sceneName;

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

	public void OnTapped() {
		sceneListController.OnSelect(this);
	}

	public void Select() {
		selectionUI.SetActive(true);
	}

	public void Deselect() {
		selectionUI.SetActive(false);
	}
}
