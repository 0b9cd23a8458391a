using UnityEngine;

/// <summary>
/// Makes the health bars shown over entities that are not the local player. Bars are made from
/// healthBarPrefab when one is set, otherwise built plainly, and kept under this object.
/// </summary>
public class HealthBarManagement : MonoBehaviour {

	static HealthBarManagement instance;

	public GameObject healthBarPrefab;

	public static HealthBarManagement GetInstance() {
		// A scene without a manager gets one on first use.
		if (instance == null) {
			instance = new GameObject("Health Bar Management").AddComponent<HealthBarManagement>();
		}
		return instance;
	}

	void Awake() {
		instance = this;
	}

	public HealthBar CreateHealthBar(Transform tracker, EntityStats entityStats, float scale) {
		GameObject barObject;
		if (this.healthBarPrefab != null) {
			barObject = (GameObject)Instantiate(this.healthBarPrefab, tracker.position, Quaternion.identity);
		}
		else {
			barObject = new GameObject("Health Bar");
			GameObject fillObject = new GameObject("Fill");
			fillObject.transform.SetParent(barObject.transform);
			barObject.AddComponent<HealthBar>();
		}
		barObject.name = "Health Bar - " + entityStats.gameObject.name;
		barObject.transform.SetParent(transform);
		barObject.transform.position = tracker.position;
		barObject.transform.localScale = Vector3.one * scale;

		HealthBar healthBar = barObject.GetComponent<HealthBar>();
		healthBar.tracker = tracker;
		return healthBar;
	}
}
