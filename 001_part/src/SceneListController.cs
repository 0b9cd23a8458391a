/*
 * Fills a scrolling list with one item per playable multiplayer scene and tracks which item is
 * selected. Start rebuilds the list from GameManagement's scene infos, selects the first child and
 * scrolls to it. OnSelect moves the selection, and the launch and next-level handlers pass the
 * selected scene name on.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneListController : MonoBehaviour {
	public GameObject sceneListItemPrefab;

	RectTransform contentPanel;

	private SceneListItem currentScene;

	ScrollRect scrollRect;

	void Awake() {
		contentPanel = transform.Find("Viewport").Find("Content").GetComponent<RectTransform>();
		scrollRect = GetComponent<ScrollRect> ();
	}

	void Start() {
		ClearAll ();

		foreach (SceneInfo si in GameManagement.GetInstance().multiplayerSceneInfos) {

			if (si.sceneName == string.Empty || si.sceneName == null) {
				continue; // we'll ignore these, these are for single player game modes
			}

			if (si.isPlayable == false) {
				continue; // we won't add these to the list
			}

			string locationName = DialogManager.GetInstance().GetConversation(si, "locationName");
			AddSceneListItem (si.sceneName, locationName, si.gameType, si.maxGreenPlayers, si.maxRedPlayers);
		}
		// set the scene 1 to show up first
		SceneListItem sli = contentPanel.transform.GetChild(0).GetComponent<SceneListItem> ();
		// Needs at least one item in the list, as GetChild(0) has no fallback for an empty content
		// panel.
		sli.Select ();
		currentScene = sli;
		SnapTo (sli.GetComponent<RectTransform>());
	}

	void SnapTo (RectTransform target) {
		// Forces layout to run so the positions read below reflect the newly added items.
		Canvas.ForceUpdateCanvases();
		
		// Shifts the content by the offset between content and target in the scroll view's local
		// space, plus one item width along x.
		contentPanel.anchoredPosition =
			(Vector2)scrollRect.transform.InverseTransformPoint(contentPanel.position)
				- (Vector2)scrollRect.transform.InverseTransformPoint (target.position)
				+ new Vector2(target.rect.width, 0);
	}

	private static void DestroyChildren(Transform transform) {
		for ( int i = transform.childCount - 1; i >= 0; i-- ) {
			Object.Destroy( transform.GetChild(i).gameObject );
		}
		// Destroy only takes effect at the end of the frame, so detaching removes the children
		// from the hierarchy now, leaving childCount at zero for the items added next.
		transform.DetachChildren();
	}

	public void ClearAll() {
		DestroyChildren (contentPanel.transform);
	}

	public void AddSceneListItem(string sceneName, string sceneText, string gameType, int leftPlayers, int rightPlayers) {
		bool updated = false;

		// first check if the listitem exists for the scene
		for(int i = contentPanel.transform.childCount - 1; i >= 0; i--) {
			SceneListItem sli = contentPanel.transform.GetChild(i).GetComponent<SceneListItem>();
			// Items are matched by the text shown in their scene name field, so adding the same
			// scene name again re-initialises that item instead of adding a duplicate.
			if (sli.sceneNameUI.text == sceneName) {
				sli.Init (this, sceneName, sceneText, gameType, leftPlayers, rightPlayers);
				updated = true;
				break;
			}
		}

		if (!updated) {
			GameObject item = Instantiate (sceneListItemPrefab);
			SceneListItem si = item.GetComponent<SceneListItem> ();
			si.Init (this, sceneName, sceneText, gameType, leftPlayers, rightPlayers);
			item.transform.SetParent(contentPanel.transform, false);
			item.transform.localScale = Vector3.one;
		}
	}

	public void OnSelect(SceneListItem selectedListItem) {
		// we can't just unselect the current scene
		for(int i = contentPanel.transform.childCount - 1; i >= 0; i-- ) {
			SceneListItem sli = contentPanel.transform.GetChild(i).GetComponent<SceneListItem>();
			if (sli == selectedListItem) {
				sli.Select();
				currentScene = sli;
			} else {
				sli.Deselect ();
			}
		}
	}

	public void OnSetNextLevel() {
		MultiplayerManagement.GetInstance().SetNextLevel(currentScene.sceneName);
	}

	public void OnLANLaunch() {
		GameEntrySceneController.GetInstance().StartHostLANMatch (currentScene.sceneName);
	}
}
