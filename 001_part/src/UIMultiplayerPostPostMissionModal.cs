/*
 * Sets up the multiplayer post-mission modal. The host, which is both server and client, gets the
 * next-mission button and the scene list. A plain client gets a waiting message instead. The
 * headline compares the player's team with the winner. The quit button leaves the mission, and the
 * right button hands the choice of next level to the scene list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class UIMultiplayerPostPostMissionModal : MonoBehaviour
{
	public TextMeshProUGUI goalUI;
	public TextMeshProUGUI missionAccomplishedTextUI;
	public Color missionAccomplishedColor;
	public Color missionFailedColor;

	public Button rightButton;
	public TextMeshProUGUI waitingForMissionText;

	public SceneListController sceneListController;

	public void Init(int myTeam, int teamThatWon, bool isServer, bool isClient) {
		Scene scene = SceneManager.GetActiveScene();
		SceneInfo sceneInfo = GameManagement.GetInstance().SceneNameToSceneInfo(scene.name);

		// A server that is not also a client matches neither branch, so the button, the waiting
		// text and the scene list keep their previous visibility.
		if (isServer && isClient) {
			// We are the server, and therefore we will choose the next level.

			rightButton.gameObject.SetActive(true);
			rightButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = "NEXT MISSION";
			waitingForMissionText.gameObject.SetActive(false);
			sceneListController.gameObject.SetActive(true);
		}
		else if (!isServer && isClient) {
			// We are the client and thefore we cannot choose the next level.

			rightButton.gameObject.SetActive(false);
			waitingForMissionText.gameObject.SetActive(true);
			sceneListController.gameObject.SetActive(false);
		}

		if (myTeam == teamThatWon) {
			missionAccomplishedTextUI.text = "MISSION ACCOMPLISHED";
			missionAccomplishedTextUI.color = missionAccomplishedColor;
		}
		else {
			missionAccomplishedTextUI.text = "MISSION FAILED";
			missionAccomplishedTextUI.color = missionFailedColor;
		}

		// Team 1 is shown as "Green" and any other team as "Red", giving the scene name followed
		// by, for example, " - Green team conquered".
		goalUI.text = scene.name + " - " + (teamThatWon == 1 ? "Green" : "Red") + " team conquered";
	}

	public void OnQuitButtonTapped() {
		SceneManagement.GetInstance().ExitMission(null);
	}

	public void OnRightButtonTapped() {
		sceneListController.OnSetNextLevel();
	}
}
