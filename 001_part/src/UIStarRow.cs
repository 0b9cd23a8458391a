using System.Collections;
using UnityEngine;
using TMPro;

/// <summary>
/// One star line of the post-mission screen: the star's description, and a star that is lit when
/// earned. A star earned in this mission lights up after its delay.
/// </summary>
public class UIStarRow : MonoBehaviour {
	public TextMeshProUGUI descriptionText;
	public GameObject achievedStar;

	public void Init(string description, bool hadStarAtBeginning, bool earnedStar, float delay) {
		this.descriptionText.text = description;

		if (hadStarAtBeginning || !earnedStar) {
			this.achievedStar.SetActive(earnedStar);
			return;
		}

		// New this mission: dark at first, lit after the delay.
		this.achievedStar.SetActive(false);
		this.StartCoroutine(this._ShowNewStar(delay));
	}

	IEnumerator _ShowNewStar(float delay) {
		yield return new WaitForSeconds(delay);
		this.achievedStar.SetActive(true);
	}
}
