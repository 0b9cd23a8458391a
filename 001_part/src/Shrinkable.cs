using System.Collections;
using UnityEngine;

/// <summary>
/// An object that shrink/grow zones can resize: Shrink and Grow scale its transform between its
/// normal size and shrunkScale of it over the given time. For the local player the main camera
/// zooms in while shrunk, and the scenery colliders kept by ShrinkerGrowerColliderController are
/// switched off while shrunk and back on when grown.
/// </summary>
public class Shrinkable : MonoBehaviour {

	public float shrunkScale = 0.25f;
	public float cameraZoomInPercentage = 0.5f;

	enum SizeState {
		Normal,
		Shrinking,
		Shrunk,
		Growing
	}

	SizeState sizeState = SizeState.Normal;
	Vector3 normalScale;

	void Awake() {
		this.normalScale = transform.localScale;
	}

	public bool IsNormalSize() {
		return this.sizeState == SizeState.Normal;
	}

	public bool IsShrunk() {
		return this.sizeState == SizeState.Shrunk;
	}

	public void Shrink(float time) {
		Debug.Log(gameObject.name + " shrinking");
		this.sizeState = SizeState.Shrinking;
		this.OnLocalPlayerResize(false, time);
		StartCoroutine(this._Resize(this.normalScale * this.shrunkScale, time, SizeState.Shrunk));
	}

	public void Grow(float time) {
		Debug.Log(gameObject.name + " growing");
		this.sizeState = SizeState.Growing;
		this.OnLocalPlayerResize(true, time);
		StartCoroutine(this._Resize(this.normalScale, time, SizeState.Normal));
	}

	IEnumerator _Resize(Vector3 targetScale, float time, SizeState endState) {
		Vector3 startScale = transform.localScale;
		float startTime = Time.time;
		while (time > 0f && Time.time < startTime + time) {
			transform.localScale = Vector3.Lerp(startScale, targetScale, (Time.time - startTime) / time);
			yield return null;
		}
		transform.localScale = targetScale;
		this.sizeState = endState;
	}

	void OnLocalPlayerResize(bool grow, float time) {
		EntityStats entityStats = GetComponent<EntityStats>();
		if (entityStats == null || !entityStats.isLocalPlayer) {
			return;
		}
		if (ShrinkerGrowerColliderController.GetInstance() != null) {
			ShrinkerGrowerColliderController.GetInstance().OnLocalPlayerGrowOrShrink(grow);
		}
		SimpleFollow follow = SceneManagement.GetInstance().GetMainCameraSimpleFollow();
		if (follow != null) {
			if (grow) {
				follow.ZoomOut(time);
			}
			else {
				follow.ZoomIn(time, this.cameraZoomInPercentage);
			}
		}
	}
}
