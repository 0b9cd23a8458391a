using UnityEngine;

/// <summary>
/// A marker on the minimap for one MiniMapEntity; it is shown only while the entity is inside the
/// upper world bounds, at the entity's x mapped onto the minimap.
/// </summary>
public class MiniMapEntry : MonoBehaviour {
	public MiniMapEntity trackedEntity;
	private MiniMapManagement miniMapManagement;

	public void init(MiniMapEntity trackedEntity, MiniMapManagement miniMapManagement) {
		this.trackedEntity = trackedEntity;
		this.miniMapManagement = miniMapManagement;
		this.SetPosition();
	}

	/// <summary>
	/// Hides the marker when the entity is out of range; back in range, the entity's Show decides,
	/// so a timed hide or a hidden entity stays hidden.
	/// </summary>
	public bool CheckRange() {
		bool inRange = this.miniMapManagement.IsInHUDRange(this.trackedEntity.transform);
		if (!inRange) {
			this.gameObject.SetActive(false);
		} else if (this.trackedEntity.showInMiniMap) {
			this.trackedEntity.Show();
		}
		return inRange;
	}

	/// <summary>
	/// Only x follows the entity; y stays where the prefab put the marker.
	/// </summary>
	public void SetPosition() {
		Vector3 position = this.transform.position;
		position.x = this.miniMapManagement.GetPositionInHUD(this.trackedEntity.transform);
		this.transform.position = position;
	}
}
