using UnityEngine;

/// <summary>
/// Survives scene loads so the campaign level selection screen knows how the last mission ended.
/// It only exists once that screen has been opened, so GetInstance may return null.
/// </summary>
public class CampaignLevelSelectionState : MonoBehaviour {
	private static CampaignLevelSelectionState instance;

	public bool justWon;
	public bool justLost;
	public string justPlayingScene;
	public bool turnOffGiantShield;

	void Awake() {
		// The first copy is kept; a copy from reopening the selection scene removes itself.
		if (instance != null && instance != this) {
			Destroy(this.gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(this.gameObject);
	}

	public static CampaignLevelSelectionState GetInstance() {
		return instance;
	}
}
