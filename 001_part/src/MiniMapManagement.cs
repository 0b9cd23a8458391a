/*
 * Maps world positions of tracked entities onto a horizontal minimap strip and creates the
 * per-entity marker objects under itself. Awake finds two UI markers under the Ground child and
 * three world markers under the Scene Management object, so the position and range methods rely on
 * Awake having run first. Add instantiates a marker prefab, parents it here and hands it both the
 * entity and this manager through init.
 */
using UnityEngine;
using TMPro;

public class MiniMapManagement : MonoBehaviour {
	private RectTransform leftMiniMapMarker;
	private RectTransform rightMiniMapMarker;

	private Transform upperWorldLeftSideMarker;
	private Transform upperWorldRightSideMarker;
	private Transform upperWorldBottomSideMarker;

	public float GetPositionInHUD(Transform entityTransform) {
		// Linear interpolation on x only: an entity halfway between the left and right world
		// markers gives xrel 0.5 and lands midway between the two minimap markers, while positions
		// outside the world markers give xrel below 0 or above 1 and are not clamped.
		float xrel = (entityTransform.position.x - upperWorldLeftSideMarker.position.x) / (upperWorldRightSideMarker.position.x - upperWorldLeftSideMarker.position.x);
		return (rightMiniMapMarker.transform.position.x - leftMiniMapMarker.position.x) * xrel + leftMiniMapMarker.position.x;
	}

	public bool IsInHUDRange(Transform entityTransform) {
		// Without a bottom marker every entity counts as in range.
		if (upperWorldBottomSideMarker == null)
			return true;
		return (entityTransform.position.x < upperWorldRightSideMarker.position.x) &&
			(entityTransform.position.x > upperWorldLeftSideMarker.position.x) &&
			(entityTransform.position.y > upperWorldBottomSideMarker.position.y);
	}

	void Awake() {
		leftMiniMapMarker = transform.Find("Ground").transform.Find("Left Marker").GetComponent<RectTransform>();
		rightMiniMapMarker = transform.Find("Ground").transform.Find("Right Marker").GetComponent<RectTransform>();

		SceneManagement sm = GameObject.Find ("Scene Management").GetComponent<SceneManagement> ();
		upperWorldLeftSideMarker = sm.transform.Find ("Upper World Left Side Marker");
		upperWorldRightSideMarker = sm.transform.Find ("Upper World Right Side Marker");
		upperWorldBottomSideMarker = sm.transform.Find ("Upper World Bottom Side Marker");

		if (upperWorldBottomSideMarker == null) {
			Debug.LogError ("No 'Upper World Bottom Side Marker' found");
		}
	}

	public MiniMapEntry Add (MiniMapEntity mme, MiniMapEntry miniMapEntryPrefab) {
		if (miniMapEntryPrefab == null) {
			return null;
		}

		GameObject newMiniMapEntry = Instantiate (miniMapEntryPrefab.gameObject);
		newMiniMapEntry.transform.SetParent(this.transform, false);

		MiniMapEntry miniMapEntry = newMiniMapEntry.GetComponent<MiniMapEntry> ();
		miniMapEntry.init (mme, this);
		return miniMapEntry;
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
