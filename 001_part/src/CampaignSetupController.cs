/*
 * Settings panel for the player name and difficulty, backed by GameManagement's saved data.
 * Difficulty buttons save at once and move the highlight. A name edit marks the timings to be
 * resent when the panel closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class CampaignSetupController : MonoBehaviour {

	public InputField nameInputFieldUI;
	public Button casualButtonUI;
	public Image casualButtonSelectedUI;
	public Button normalButtonUI;
	public Image normalButtonSelectedUI;

	[HideInInspector]
	public bool firstTime = false;

	private bool nameChanged=false;

	void Start(){
		nameInputFieldUI.text = GameManagement.GetInstance ().GetName ();
		UpdateDifficultySelection ();
	}

	/// <summary>
	/// Any difficulty other than Casual highlights the Normal button.
	/// </summary>
	void UpdateDifficultySelection(){
		if (GameManagement.GetInstance ().savedData.gameDifficulty == SavedData.GameDifficulty.Casual) {
			ShowOrHideCasualSelected (true);
		} else {
			ShowOrHideNormalSelected(true);
		}
	}

	/// <summary>
	/// The two highlights are kept mutually exclusive.
	/// </summary>
	void ShowOrHideCasualSelected(bool show){
		casualButtonSelectedUI.gameObject.SetActive (show);
		normalButtonSelectedUI.gameObject.SetActive (!show);
	}

	void ShowOrHideNormalSelected(bool show){
		casualButtonSelectedUI.gameObject.SetActive (!show);
		normalButtonSelectedUI.gameObject.SetActive (show);
	}

	//Triggered by UI
	public void OnCasualButtonTapped(){
		GameManagement.GetInstance ().savedData.SetDifficulty (SavedData.GameDifficulty.Casual);
		GameManagement.GetInstance ().savedData.Save ();
		UpdateDifficultySelection ();
	}

	//Triggered by UI
	public void OnNormalButtonTapped(){
		GameManagement.GetInstance ().savedData.SetDifficulty (SavedData.GameDifficulty.Normal);
		GameManagement.GetInstance ().savedData.Save ();
		UpdateDifficultySelection ();
	}

	//Triggered by UI
	public void OnNameChanged(){
		// The field is overwritten with SetName's return value rather than keeping the typed text.
		nameInputFieldUI.text = GameManagement.GetInstance ().SetName (nameInputFieldUI.text);
		nameChanged = true;
	}

	//Triggered by UI
	public void OnClose(){
		// On the first visit, a dialog script starts before the panel hides.
		if (firstTime) {
			DialogManager.GetInstance ().PlayFromBeginning ("Scene Scripts/CampaignLevelSelectionScript","firstTimeAfterSettings",false);
		}
		// Timings are sent once on close, not after every edit, and only if the name changed.
		if (nameChanged) {
			FastestTimeSender.GetInstance ().SendTimings ();
			nameChanged=false;
		}
		this.gameObject.SetActive (false);
	}
}
