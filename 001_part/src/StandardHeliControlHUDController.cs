using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-level HUD: the touch buttons a level can switch off, the timer and score labels a level
/// can switch on, and the minimap.
/// </summary>
public class StandardHeliControlHUDController : MonoBehaviour {
	private static StandardHeliControlHUDController instance;

	public Text timeText;
	public Text leftScoreText;
	public Text rightScoreText;
	public MiniMapManagement miniMapManagement;

	public GameObject bombButton;
	public GameObject rocketButton;
	public GameObject shootDirectionControls;
	public GameObject entityReleaseButton;
	public GameObject turnButton;

	void Awake() {
		instance = this;
		// The timer and the scores are only shown by the levels that use them.
		this.timeText.gameObject.SetActive(false);
		this.leftScoreText.gameObject.SetActive(false);
		this.rightScoreText.gameObject.SetActive(false);
	}

	public static StandardHeliControlHUDController GetInstance() {
		return instance;
	}

	public void EnableBombButton(bool enable) {
		this.bombButton.SetActive(enable);
	}

	public void EnableRocketButton(bool enable) {
		this.rocketButton.SetActive(enable);
	}

	public void EnableShootDirectionControls(bool enable) {
		this.shootDirectionControls.SetActive(enable);
	}

	public void EnableEntityReleaseButton(bool enable) {
		this.entityReleaseButton.SetActive(enable);
	}

	public void EnableTurnButton(bool enable) {
		this.turnButton.SetActive(enable);
	}

	/// <summary>
	/// Tints every button image, including those of buttons switched off for now.
	/// </summary>
	public void SetButtonColor(Color color) {
		GameObject[] buttons = { this.bombButton, this.rocketButton, this.shootDirectionControls, this.entityReleaseButton, this.turnButton };
		foreach (GameObject button in buttons) {
			foreach (Image image in button.GetComponentsInChildren<Image>(true)) {
				image.color = color;
			}
		}
	}
}
