using UnityEngine;

/// <summary>
/// Mini map entity.
/// Attach me to a game object and I will fetch a marker on the map
/// And show it where I am.
/// I am the minimap component
/// and I contain the base minimap routine
/// and I instantiate a per team object depending on my team
/// </summary>
public class MiniMapEntity : MonoBehaviour {

	private MiniMapEntry miniMapEntryInstance;

	private MiniMapManagement miniMapManagement;

	private float lastTimeRangeChecked = 0;
	private float rateToCheckForInRange = 0.25f;

	public  MiniMapEntry[] perTeamMiniMapEntryPrefab; // this gets the base map entry from the inspector
	public bool showInMiniMap = true;
	protected float hideOnMiniMapUntil;

	void Awake() {
		return;
	}

	void Start () {
		Reset ();
	}
	
	/// <summary>
	/// Rebuilds the marker from scratch, so it can be called again on revival; the old entry is
	/// destroyed first so only one marker per entity exists.
	/// </summary>
	public void Reset() {
		if (miniMapEntryInstance != null) {
			Destroy (miniMapEntryInstance.gameObject); // handle the case when I'm just reviving
		}

		miniMapManagement = StandardHeliControlHUDController.GetInstance().miniMapManagement;
		int teamMe = EntityStats.Get(this.gameObject).team;
		// The team value indexes the prefab array directly, so the inspector array needs one slot
		// per team or this throws.
		MiniMapEntry miniMapEntryToInstantiate = perTeamMiniMapEntryPrefab [teamMe];
		if (miniMapManagement != null) {
			miniMapEntryInstance = miniMapManagement.Add (this, miniMapEntryToInstantiate);
		}

		if (miniMapEntryInstance == null) {
			return; // we'll skip the routines below if there's no minimap entry
		}

		if (showInMiniMap) {
			Show ();
		} else {
			Hide ();
		}

		// Entities that start out of range are disabled for good when the scene asks for it, so
		// their marker is never range checked again.
		bool bInRange = miniMapEntryInstance.CheckRange();
		if (!bInRange && SceneManagement.GetInstance().permanentlyHideMiniMapEntriesForInitiallyHiddenEntities) {
			this.enabled = false;
		} else {
			this.enabled = true;
		}
		// The random offset of up to 0.25 seconds spreads the range checks of many entities over
		// different frames.
		lastTimeRangeChecked = Time.time + Random.Range (0, rateToCheckForInRange);
	}


	public void HideOnMiniMapFor(float seconds) {
		Hide ();
		hideOnMiniMapUntil = Time.time + seconds;
	}
	public void Hide() {
		if (miniMapEntryInstance == null) {
			return;
		}

		miniMapEntryInstance.gameObject.SetActive (false);
	}

	public void Show () {
		if (miniMapEntryInstance == null) {
			return;
		}

		// A timed hide from HideOnMiniMapFor wins over Show until that time passes.
		if (Time.time < hideOnMiniMapUntil) {
			return;
		}

		if (miniMapEntryInstance.trackedEntity != null && ! miniMapManagement.IsInHUDRange(miniMapEntryInstance.trackedEntity.transform)) {
			return;
		}

		miniMapEntryInstance.gameObject.SetActive (true);
		miniMapEntryInstance.SetPosition ();
	}

	void Update() {
		if (miniMapEntryInstance == null) {
			return; // something must have destroyed my instance, just quit here
		}

		// Checks range about every 0.25 seconds instead of every frame.
		if (Time.time > lastTimeRangeChecked + rateToCheckForInRange) {
			lastTimeRangeChecked = Time.time;
			miniMapEntryInstance.CheckRange();
		}
	}
}
