using UnityEngine;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour {
	public Text titleText;
	public Text tipText;

	/// <summary>
	/// Shows the name of the scene being loaded and a random tip; without a scene name it is the
	/// quick version with neither.
	/// </summary>
	public void Init(string sceneName = null) {
		string[] tips = GameManagement.GetInstance().tips;
		this.titleText.text = sceneName == null ? "" : sceneName;
		this.tipText.text = sceneName == null ? "" : tips[Random.Range(0, tips.Length)];
	}
}
