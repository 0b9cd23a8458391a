/*
 * Drives a four-tab multiplayer menu in which each tab is a button paired with a panel. Every tap
 * handler first calls SetAllInactive to grey all four buttons and hide all panels, then recolours
 * its own button and shows its panel, so one panel is visible afterwards. Only the find LAN tab
 * starts match polling on GameEntrySceneController, while the other tabs and OnCancel stop it. The
 * name field is filled from and written back through GameManagement.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerMenuController : MonoBehaviour {
	//menu links
	public GameObject hostLANGameButtonGO;
	public GameObject hostLANGamePanelGO;

	public GameObject findLANGameButtonGO;
	public GameObject findLANGamePanelGO;

	public GameObject hostInternetGameButtonGO;
	public GameObject hostInternetGamePanelGO;

	public GameObject multiplayerSetupButtonGO;
	public GameObject multiplayerSetupPanelGO;

	public InputField nameUI;

	public Color buttonActiveColor = Color.white;
	public Color buttonPressedColor = Color.white;
	public Color buttonInactiveColor = Color.white;

	/// <summary>
	/// Opens the find LAN tab through Init and then loads the stored name into the input field.
	/// </summary>
	public void OnEnabled() {
		Init ();

		nameUI.text = GameManagement.GetInstance ().GetName ();
	}

	public void Init() {
		OnFindLANGameTapped ();
	}

	void SetAllInactive() {
		ColorBlock cb;

		// ColorBlock is a struct, so each block is read, edited and assigned back to the button;
		// editing the copy alone would leave the button unchanged.
		cb = hostLANGameButtonGO.GetComponent<Button> ().colors;
		cb.normalColor = buttonInactiveColor;
		cb.pressedColor = buttonPressedColor;
		cb.highlightedColor = buttonInactiveColor;
		hostLANGameButtonGO.GetComponent<Button> ().colors = cb;
		hostLANGamePanelGO.SetActive (false);

		cb = hostInternetGameButtonGO.GetComponent<Button> ().colors;
		cb.normalColor = buttonInactiveColor;
		cb.pressedColor = buttonPressedColor;
		cb.highlightedColor = buttonInactiveColor;
		hostInternetGameButtonGO.GetComponent<Button> ().colors = cb;
		hostInternetGamePanelGO.SetActive (false);

		cb = findLANGameButtonGO.GetComponent<Button> ().colors;
		cb.normalColor = buttonInactiveColor;
		cb.pressedColor = buttonPressedColor;
		cb.highlightedColor = buttonInactiveColor;
		findLANGameButtonGO.GetComponent<Button> ().colors = cb;
		findLANGamePanelGO.SetActive (false);

		cb = multiplayerSetupButtonGO.GetComponent<Button> ().colors;
		cb.normalColor = buttonInactiveColor;
		cb.pressedColor = buttonPressedColor;
		cb.highlightedColor = buttonInactiveColor;
		multiplayerSetupButtonGO.GetComponent<Button> ().colors = cb;
		multiplayerSetupPanelGO.SetActive (false);
	}

	public void OnHostLANGameTapped() {
		SetAllInactive ();
		ColorBlock cb = hostLANGameButtonGO.GetComponent<Button> ().colors;
		// pressedColor keeps the value SetAllInactive gave it, so only the normal and highlighted
		// colours mark the active tab.
		cb.normalColor = buttonActiveColor;
		cb.highlightedColor = buttonActiveColor;
		hostLANGameButtonGO.GetComponent<Button> ().colors = cb;
		hostLANGamePanelGO.SetActive (true);

		// control the polling when we're at the match select
		GameEntrySceneController.GetInstance().StopFindingMatches();
	}

	public void OnFindLANGameTapped() {
		SetAllInactive ();
		ColorBlock cb = findLANGameButtonGO.GetComponent<Button> ().colors;
		cb.normalColor = buttonActiveColor;
		cb.highlightedColor = buttonActiveColor;
		findLANGameButtonGO.GetComponent<Button> ().colors = cb;
		findLANGamePanelGO.SetActive (true);

		// control the polling when we're at the match select
		GameEntrySceneController.GetInstance().StartFindingMatches();
	}

	public void OnHostInternetGameTapped() {
		SetAllInactive ();
		ColorBlock cb = hostInternetGameButtonGO.GetComponent<Button> ().colors;
		cb.normalColor = buttonActiveColor;
		cb.highlightedColor = buttonActiveColor;
		hostInternetGameButtonGO.GetComponent<Button> ().colors = cb;
		hostInternetGamePanelGO.SetActive (true);

		// control the polling when we're at the match select
		GameEntrySceneController.GetInstance().StopFindingMatches();
	}

	public void OnMultiplayerSetupTapped() {
		SetAllInactive ();
		ColorBlock cb = multiplayerSetupButtonGO.GetComponent<Button> ().colors;
		cb.normalColor = buttonActiveColor;
		cb.highlightedColor = buttonActiveColor;
		multiplayerSetupButtonGO.GetComponent<Button> ().colors = cb;
		multiplayerSetupPanelGO.SetActive (true);

		// set the name up
		nameUI.text = GameManagement.GetInstance ().GetName ();

		// control the polling when we're at the match select
		GameEntrySceneController.GetInstance().StopFindingMatches();
	}

	/// <summary>
	/// Clears every tab, stops polling and hides this whole menu object, so Init or a tap handler
	/// is needed to show a panel again.
	/// </summary>
	public void OnCancel() {
		SetAllInactive ();

		// control the polling when we're at the match select
		GameEntrySceneController.GetInstance().StopFindingMatches();

		this.gameObject.SetActive (false);
	}

	/// <summary>
	/// The field is overwritten with the value SetName returns, so whatever GameManagement keeps is
	/// what the player then sees.
	/// </summary>
	public void OnChangeName() {
		nameUI.text = GameManagement.GetInstance ().SetName (nameUI.text);

	}
}
