/*
 * Draws a two-point line between two transforms and refreshes both ends every frame while active,
 * so the beam follows moving objects. TurnOn sets the ends and shows it.
 */
using UnityEngine;

public class BeamRenderer : MonoBehaviour {
	LineRenderer tractorBeamRenderer;
	Transform from, to;

	void Start() {
		tractorBeamRenderer = GetComponent<LineRenderer>();
		gameObject.SetActive(false);
	}

	void Update() {
		_RenderTractorBeam();
	}

	public void TurnOn(Transform from, Transform to) {
		this.from = from;
		this.to = to;

		_RenderTractorBeam();
		gameObject.SetActive(true);
	}

	public void TurnOff() {
		gameObject.SetActive(false);
	}

	void _RenderTractorBeam() {
		// Skips drawing until both ends are set.
		if (from == null || to == null) {
			return;
		}

		tractorBeamRenderer.SetPosition(0, from.position);
		tractorBeamRenderer.SetPosition(1, to.position);
	}
}
