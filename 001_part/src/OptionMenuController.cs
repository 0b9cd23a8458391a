/*
 * Runs a four-tab options menu for ships, weapons, armor and hats, where each tab is a button
 * paired with a panel. Each tap handler calls SetAllInactive to reset all four button colour
 * blocks and hide all panels, then gives its own button the active colour and shows its panel, so
 * one panel is visible at a time.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionMenuController : MonoBehaviour {
	//menu links
	public GameObject shipsButtonGO;
	public GameObject shipsPanelGO;

	public GameObject weaponsButtonGO;
	public GameObject weaponsPanelGO;

	public GameObject armorButtonGO;
	public GameObject armorPanelGO;

	public GameObject hatsButtonGO;
	public GameObject hatsPanelGO;

	public Color buttonActiveColor = Color.white;
	public Color buttonPressedColor = Color.white;
	public Color buttonInactiveColor = Color.white;

	/// <summary>
	/// Start runs once per component, so the ships tab is the default only the first time;
	/// re-enabling the menu later keeps whichever tab was last chosen.
	/// </summary>
	public void Start() {
		OnShipsButtonTapped ();
	}

	void SetAllInactive() {
		ColorBlock cb;

		// Each ColorBlock is a struct copy, so it has to be assigned back to the button after
		// editing.
		cb = shipsButtonGO.GetComponent<Button> ().colors;
		cb.normalColor = buttonInactiveColor;
		cb.pressedColor = buttonPressedColor;
		cb.highlightedColor = buttonInactiveColor;
		shipsButtonGO.GetComponent<Button> ().colors = cb;

		shipsPanelGO.SetActive (false);


		cb = weaponsButtonGO.GetComponent<Button> ().colors;
		cb.normalColor = buttonInactiveColor;
		cb.pressedColor = buttonPressedColor;
		cb.highlightedColor = buttonInactiveColor;
		weaponsButtonGO.GetComponent<Button> ().colors = cb;

		weaponsPanelGO.SetActive (false);


		cb = armorButtonGO.GetComponent<Button> ().colors;
		cb.normalColor = buttonInactiveColor;
		cb.pressedColor = buttonPressedColor;
		cb.highlightedColor = buttonInactiveColor;
		armorButtonGO.GetComponent<Button> ().colors = cb;

		armorPanelGO.SetActive (false);


		cb = hatsButtonGO.GetComponent<Button> ().colors;
		cb.normalColor = buttonInactiveColor;
		cb.pressedColor = buttonPressedColor;
		cb.highlightedColor = buttonInactiveColor;
		hatsButtonGO.GetComponent<Button> ().colors = cb;

		hatsPanelGO.SetActive (false);
	}


	public void OnShipsButtonTapped() {
		SetAllInactive ();
		// Only normal and highlighted colours change here; pressed keeps the value SetAllInactive
		// set.
		ColorBlock cb = shipsButtonGO.GetComponent<Button> ().colors;
		cb.normalColor = buttonActiveColor;
		cb.highlightedColor = buttonActiveColor;
		shipsButtonGO.GetComponent<Button> ().colors = cb;

		shipsPanelGO.SetActive (true);
	}

	public void OnWeaponsButtonTapped() {
		SetAllInactive ();
		ColorBlock cb = weaponsButtonGO.GetComponent<Button> ().colors;
		cb.normalColor = buttonActiveColor;
		cb.highlightedColor = buttonActiveColor;
		weaponsButtonGO.GetComponent<Button> ().colors = cb;

		weaponsPanelGO.SetActive (true);
	}

	public void OnArmorsButtonTapped() {
		SetAllInactive ();
		ColorBlock cb = armorButtonGO.GetComponent<Button> ().colors;
		cb.normalColor = buttonActiveColor;
		cb.highlightedColor = buttonActiveColor;
		armorButtonGO.GetComponent<Button> ().colors = cb;

		armorPanelGO.SetActive (true);
	}

	public void OnHatsButtonTapped() {
		SetAllInactive ();
		ColorBlock cb = hatsButtonGO.GetComponent<Button> ().colors;
		cb.normalColor = buttonActiveColor;
		cb.highlightedColor = buttonActiveColor;
		hatsButtonGO.GetComponent<Button> ().colors = cb;

		hatsPanelGO.SetActive (true);
	}
}
