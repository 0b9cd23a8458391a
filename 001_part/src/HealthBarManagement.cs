using UnityEngine;

/// <summary>
/// Makes the health bars shown over entities that are not the local player, kept under this
/// object.
/// </summary>
public class HealthBarManagement : MonoBehaviour {

	static HealthBarManagement instance;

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
		HealthBar healthBar = new GameObject("Health Bar - " + entityStats.gameObject.name).AddComponent<HealthBar>();
		healthBar.transform.SetParent(transform);
		healthBar.transform.position = tracker.position;
		healthBar.transform.localScale = Vector3.one * scale;
		healthBar.fill = new GameObject("Fill").transform;
		healthBar.fill.SetParent(healthBar.transform);
		healthBar.tracker = tracker;
		return healthBar;
	}
}
