using UnityEngine;

/// <summary>
/// Keeps the LineRenderer on this object drawn through transformsToTrack, point i at transform i.
/// An empty slot leaves its point where it is.
/// </summary>
public class LineRendererUpdateLinePosition : MonoBehaviour
{
	public Transform[] transformsToTrack;

	private LineRenderer lineRenderer;

	void Awake() {
		this.lineRenderer = GetComponent<LineRenderer>();
	}

	void Update() {
		for (int i = 0; i < this.transformsToTrack.Length; i++) {
			if (this.transformsToTrack[i] != null) {
				this.lineRenderer.SetPosition(i, this.transformsToTrack[i].position);
			}
		}
	}
}
