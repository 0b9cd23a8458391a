using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves this transform towards objectToFollow plus offset each LateUpdate; speed -1 means snap
/// every frame.
/// </summary>
public class SimpleFollow : MonoBehaviour {

	public GameObject objectToFollow;
	public Vector3 offset;
	public float speed = -1f;
	public float instantSnapDistance = 50f;
	float instantSnapDistance2;

	bool isZoomedOut = true;

	bool isZooming;
	Vector3 originalOffset;

	void Start () {
		originalOffset = offset;
		// Squared so it can be compared to sqrMagnitude without a square root. Example: 50 becomes
		// 2500.
		instantSnapDistance2 = instantSnapDistance * instantSnapDistance;
	}

	public void FollowObject(GameObject go) {
		objectToFollow = go;
		UpdatePosition(true);
	}

	// Use LateUpdate when moving the camera
	// From https://docs.unity3d.com/Manual/ExecutionOrder.html :
	// """
	// For example, you might have a script that moves an object you’ve attached a camera to.
	// You are going to attach the camera to the object whenever you load the scene.
	// In that case you can easily make a subscript that does the job better.
	// If you have done all the moving in Update it is possible that the object will move before the camera in some frames
	// and after the camera in other frames. The result is that the object will be shaking in the view.
	// To solve this you can do all camera movement in LateUpdate.
	// This will make sure that the object has already moved.
	// """
	void LateUpdate() {
		UpdatePosition(false);
	}

	void UpdatePosition(bool forceToPosition) {
		if (objectToFollow == null) {
			return;
		}

		if (speed == -1 || forceToPosition) {
			transform.position = objectToFollow.transform.position + offset;
		}
		else {
			Vector3 targetPosition = objectToFollow.transform.position + offset;
			// Targets farther than instantSnapDistance are jumped to instead of moved towards.
			if ((targetPosition-transform.position).sqrMagnitude > instantSnapDistance2) {
				transform.position = objectToFollow.transform.position + offset;
			}
			else {
				transform.position = Vector3.MoveTowards (transform.position, targetPosition, Time.deltaTime * speed);
			}
		}
	}

	public void SetXYOffset(Vector2 newOffset) {
		offset.x = newOffset.x;
		offset.y = newOffset.y;
	}

	public void ResetXYOffset() {
		offset.x = originalOffset.x;
		offset.y = originalOffset.y;
	}

	public bool IsNormalZoom() {
		return isZoomedOut;
	}

	/// <summary>
	/// True while zoomed in or mid-zoom.
	/// </summary>
	public bool IsShrunkOrChangingSize() {
		return !isZoomedOut || isZooming;
	}

	/// <summary>
	/// Ignored while a zoom runs or when already at normal zoom; returns z to its starting value.
	/// </summary>
	public void ZoomOut(float transitionTime) {
		if (isZooming) {
			return;
		}

		if (IsNormalZoom()) {
			return;
		}

		StartCoroutine(_ChangeScale(true, originalOffset.z, transitionTime));
	}

	public void ZoomIn(float transitionTime, float zoomInPercentage) {
		if (isZooming) {
			return;
		}

		if (!IsNormalZoom()) {
			return;
		}
		// Example: originalOffset.z -20 and zoomInPercentage 0.5 give a target z of -10.
		StartCoroutine(_ChangeScale(false, zoomInPercentage * originalOffset.z, transitionTime));
	}

	IEnumerator _ChangeScale(bool zoomOut, float newZ, float transitionTime) {
		isZooming = true;
		// Rate is chosen so the whole distance is covered in transitionTime seconds. Example: from
		// -20 to -10 over 0.5 s moves 20 units per second.
		float scaleMagnitudeDelta = Mathf.Abs(offset.z-newZ);
		if (transitionTime > 0) {
			while (true) {
				offset.z = Mathf.MoveTowards(offset.z, newZ, Time.deltaTime * scaleMagnitudeDelta / transitionTime);
				if (offset.z == newZ) {
					break;
				}
				yield return new WaitForEndOfFrame();
			}
		}
		else {
			offset.z = newZ;
		}

		// Zoom state flips only after the move ends; a zero or negative transitionTime sets z at
		// once.
		isZoomedOut = zoomOut;
		isZooming = false;
	}

}
