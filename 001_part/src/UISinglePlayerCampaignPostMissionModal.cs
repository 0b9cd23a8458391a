/*
 * Fills in the single-player campaign result modal. Awake gives RateBox the alert adapter. Init
 * first hides every optional element and then shows the ones the outcome needs. A win shows either
 * a next-mission button, a loadout button with unlock panels after a boss scene that awarded
 * items, or neither. A loss shows retry and quit. Init then draws the star rows, the star score
 * and the time. Init stores successNextButtonGoToSetup, which decides what the next button does,
 * so Init must run before that button is tapped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PaperPlaneTools;

public class UISinglePlayerCampaignPostMissionModal : MonoBehaviour
{
	public UIStarRow[] starRowUIs;
	public TextMeshProUGUI centralScoreUI;
	public TextMeshProUGUI goalUI;
	public TextMeshProUGUI missionAccomplishedTextUI;
	public string missionAccomplishedText;
	public Color missionAccomplishedColor;
	public string missionFailedText;
	public Color missionFailedColor;

	public Button failedQuitButton;
	public Button failedRetryButton;
	public Button successQuitButton;
	public Button successNextButton;

	public string failedQuitText;
	public string failedRetryText;
	public string successQuitText;
	public string successNextText;
	public string successLoadoutText;

	public Text casualDifficultyNoteTextUI;
	public AlertUnityUIAdapter rateBox;
	public TextMeshProUGUI timeTakenUI;

	public Text nextMissionAnnotation;

	bool successNextButtonGoToSetup;

	public PostMissionShipUnlock postMissionShipUnlock;
	public PostMissionSymbolUnlock[] postMissionSymbolUnlocks;

	void Awake() {
		PaperPlaneTools.RateBox.Instance.AlertAdapter = rateBox.GetComponent<IAlertPlatformAdapter>();
	}

	public void Init(bool win, float timeTaken, List<ShipInfo> shipInfosAwarded, List<BlasterInfo> blasterInfosAwarded, List<RocketInfo> rocketInfosAwarded, List<BombInfo> bombInfosAwarded) {
		// True if at least one award list is non-null and non-empty. Only the boss-scene branch
		// reads it.
		bool anythingAwarded = (shipInfosAwarded != null && shipInfosAwarded.Count > 0)
			|| (blasterInfosAwarded != null && blasterInfosAwarded.Count > 0)
			|| (rocketInfosAwarded != null && rocketInfosAwarded.Count > 0)
			|| (bombInfosAwarded != null && bombInfosAwarded.Count > 0);


		SceneInfo sceneInfo = GameManagement.GetInstance().GetCurrentSceneInfo();

		// Everything optional is hidden first, so each branch below only switches on what it
		// needs.
		failedQuitButton.gameObject.SetActive(false);
		failedRetryButton.gameObject.SetActive(false);
		successQuitButton.gameObject.SetActive(false);
		successNextButton.gameObject.SetActive(false);
		nextMissionAnnotation.gameObject.SetActive(false);
		postMissionShipUnlock.gameObject.SetActive(false);
		foreach (PostMissionSymbolUnlock symbolUnlock in postMissionSymbolUnlocks) {
			symbolUnlock.gameObject.SetActive(false);
		}
		casualDifficultyNoteTextUI.gameObject.SetActive(false);

		if (win) {
			missionAccomplishedTextUI.text = missionAccomplishedText;
			missionAccomplishedTextUI.color = missionAccomplishedColor;

			successQuitButton.gameObject.SetActive(true);
			successQuitButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = successQuitText;

			if (GameManagement.GetInstance().savedData.gameDifficulty == SavedData.GameDifficulty.Casual) {
				casualDifficultyNoteTextUI.gameObject.SetActive(true);
			}

			SceneInfo nextSceneInfo = GameManagement.GetInstance().GetNextSceneInfo();

			// The non-boss check comes first. A boss scene goes to the loadout branch only if
			// something was awarded. Otherwise, as with a non-boss scene that has no next scene,
			// the next button stays hidden.
			if (!sceneInfo.isBossScene && nextSceneInfo != null) {
				successNextButton.gameObject.SetActive(true);
				successNextButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = successNextText;
				nextMissionAnnotation.gameObject.SetActive(true);
				string nextMissionAnnotationText = DialogManager.GetInstance().GetConversation(nextSceneInfo, "locationName");
				// The location name is split onto two lines before "Level". For example, "Harbor
				// Level 3" becomes "Harbor", a line break, then "Level 3". Substring(0, index - 1)
				// drops the character just before "Level", such as the space.
				int indexOfLevel = nextMissionAnnotationText.IndexOf("Level");
				if (indexOfLevel != -1) {
					nextMissionAnnotationText = nextMissionAnnotationText.Substring(0, indexOfLevel-1) + "\n" + nextMissionAnnotationText.Substring(indexOfLevel);
				}
				nextMissionAnnotation.text = nextMissionAnnotationText;
			}
			else if (sceneInfo.isBossScene && anythingAwarded) {
				successNextButton.gameObject.SetActive(true);
				successNextButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = successLoadoutText;
				successNextButtonGoToSetup = true;
				casualDifficultyNoteTextUI.gameObject.SetActive(false);

				if (shipInfosAwarded != null && shipInfosAwarded.Count > 0) {
					// Only the first awarded ship is shown, even if the list holds more. The same
					// applies to blasters, rockets and bombs below.
					ShipInfo shipInfo = shipInfosAwarded[0];

					postMissionShipUnlock.gameObject.SetActive(true);
					postMissionShipUnlock.title.text = "NEW SHIP!";
					postMissionShipUnlock.subtitle.text = shipInfo.name;
					postMissionShipUnlock.uiObject3D.ObjectPrefab = shipInfo.previewPrefab.transform;
				}

				// Blaster, rocket and bomb fill the symbol panels in that order, packed from slot
				// 0. With no blaster but a rocket and a bomb, the rocket uses slot 0 and the bomb
				// slot 1. All three need postMissionSymbolUnlocks to hold at least three panels.
				int symbolUnlockCount = 0;

				if (blasterInfosAwarded != null && blasterInfosAwarded.Count > 0) {
					BlasterInfo blasterInfo = blasterInfosAwarded[0];

					PostMissionSymbolUnlock thisSymbolUnlock = postMissionSymbolUnlocks[symbolUnlockCount];
					symbolUnlockCount++;

					thisSymbolUnlock.gameObject.SetActive(true);
					thisSymbolUnlock.title.text = "NEW BLASTER!";
					thisSymbolUnlock.subtitle.text = blasterInfo.name;
					thisSymbolUnlock.image.sprite = LoadOutController.GetBlasterIcon(blasterInfo.id);
				}

				if (rocketInfosAwarded != null && rocketInfosAwarded.Count > 0) {
					RocketInfo rocketInfo = rocketInfosAwarded[0];
					
					PostMissionSymbolUnlock thisSymbolUnlock = postMissionSymbolUnlocks[symbolUnlockCount];
					symbolUnlockCount++;

					thisSymbolUnlock.gameObject.SetActive(true);
					thisSymbolUnlock.title.text = "NEW ROCKET!";
					thisSymbolUnlock.subtitle.text = rocketInfo.name;
					thisSymbolUnlock.image.sprite = LoadOutController.GetRocketIcon(rocketInfo.id);
				}

				if (bombInfosAwarded != null && bombInfosAwarded.Count > 0) {
					BombInfo bombInfo = bombInfosAwarded[0];

					PostMissionSymbolUnlock thisSymbolUnlock = postMissionSymbolUnlocks[symbolUnlockCount];
					symbolUnlockCount++;
					
					thisSymbolUnlock.gameObject.SetActive(true);
					thisSymbolUnlock.title.text = "NEW BOMB!";
					thisSymbolUnlock.subtitle.text = bombInfo.name;
					thisSymbolUnlock.image.sprite = LoadOutController.GetBombIcon(bombInfo.id);
				
				}
			}
			else {
				successNextButton.gameObject.SetActive(false);
			}
		}
		else {
			missionAccomplishedTextUI.text = missionFailedText;
			missionAccomplishedTextUI.color = missionFailedColor;

			failedQuitButton.gameObject.SetActive(true);
			failedQuitButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = failedQuitText;
			failedRetryButton.gameObject.SetActive(true);
			failedRetryButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = failedRetryText;
		}

		int starsThatCount = 0;
		int earnedStars = 0;

		// Star rows beyond the scene's star count are hidden. With 5 rows and 3 stars, rows 3 and
		// 4 are turned off.
		for (int i=0; i<starRowUIs.Length; i++) {
			if (i >= sceneInfo.stars.Length) {
				starRowUIs[i].gameObject.SetActive(false);
			}
			else {
				starRowUIs[i].gameObject.SetActive(true);
				StarInfo starInfo = sceneInfo.stars[i];

				bool earnedThisStar = GameManagement.GetInstance().savedData.IsStarKeyAchieved(starInfo.key);
				bool hadStarAtBeginning = SceneManagement.GetInstance().starsAchievedAtBeginning.Contains(starInfo.key);

				// The last argument starts at 0.5 and grows by 0.25 for each newly earned star in
				// earlier rows. If rows 0 and 1 are both new, rows 0, 1 and 2 get 0.5, 0.75 and
				// 1.0.
				starRowUIs[i].Init(starInfo.description, hadStarAtBeginning, earnedThisStar, 0.5f + 0.25f * earnedStars);
				
				if (earnedThisStar) {
					// starsThatCount includes stars held before the mission, while earnedStars
					// counts only new ones. So a scene with 3 stars, one old and one new, shows "2
					// of 3".
					starsThatCount++;
				}
				if (!hadStarAtBeginning && earnedThisStar) {
					earnedStars++;
				}
			}
		}

		goalUI.text = DialogManager.GetInstance().GetConversation(sceneInfo, "locationName");
		centralScoreUI.text = System.String.Empty + starsThatCount + " of " + sceneInfo.stars.Length;

		string timeTakenString = "--";
		if (win) {
			// The "F3" format keeps three decimals, so 12.3456 becomes "12.346s". A loss shows
			// "--".
			timeTakenString = System.String.Empty + timeTaken.ToString("F3") + "s";
		}
		timeTakenUI.text = "Time: " + timeTakenString + "\nBest: " + GameManagement.GetInstance().savedData.GetSceneFastestTimeString(sceneInfo.sceneName);

		// The rating prompt is considered only after a win, and only once saved data reports that
		// star key as achieved.
		if (win && GameManagement.GetInstance().savedData.IsStarKeyAchieved("COII Level 2", "win")) {
			// Show rate box soon.
			StartCoroutine(_ShowRateBoxSoon());
		}
	}

	IEnumerator _ShowRateBoxSoon() {
		// Waits 3 seconds so the prompt appears after the modal has shown.
		yield return new WaitForSeconds(3);

		RateBox.Instance.Show();
	}

	public void OnFailedRetryButtonTapped() {
		SceneManagement.GetInstance().RestartLevel();
	}

	public void OnFailedQuitButtonTapped() {
		SceneManagement.GetInstance().ExitMission(null);
	}

	public void OnSuccessQuitButtonTapped() {
		SceneManagement.GetInstance().ExitMission(null);
	}

	public void OnSuccessNextButtonTapped() {
		// The loadout path first sets flags on GameManagement and then leaves for setup, with
		// setup's exit going to campaign level selection.
		if (successNextButtonGoToSetup) {
			GameManagement.GetInstance().goToCampaignAfterSetup = true;
			GameManagement.GetInstance().setupExitGoesToScene = "Campaign Level Selection";
			SceneManagement.GetInstance().ExitToSetup();
		}
		else {

			// The next scene is looked up again when the button is tapped, not taken from Init.
			SceneInfo nextSceneInfo = GameManagement.GetInstance().GetNextSceneInfo();
			SceneManagement.GetInstance().ExitMission(nextSceneInfo.sceneName);
		}
	}
}
