/*
 * Shows a damage-direction indicator on a canvas. The first instance to wake becomes the static
 * instance. ShowPainAtDirection scales the x and y of a direction by the canvas rect's xMax and
 * yMax to get an anchored position. It then starts a coroutine that emits three particles 0.1
 * seconds apart, each turned toward that position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIPainController : MonoBehaviour {
	private static UIPainController instance;

	public ParticleSystem painIndicator;

	RectTransform canvasRectTransform;
	RectTransform painIndicatorRectTransform;

	private Vector2 tv;
	private Vector3 tRotation = Vector3.zero;

	public static UIPainController GetInstance() {
		return instance;
	}

	// Use this for initialization
	void Awake () {
		// Only the first instance is stored. Later instances still set up their own transforms,
		// but GetInstance never returns them.
		if (instance == null) instance = this;

		canvasRectTransform = GetComponent<RectTransform>();
		painIndicatorRectTransform = painIndicator.GetComponent<RectTransform>();
	}

	public void ShowPainAtDirection(Vector3 direction) {
		// The direction (1, 0) lands at x = xMax and y = 0. The z component is ignored.
		tv.x = direction.x * canvasRectTransform.rect.xMax;
		tv.y = direction.y * canvasRectTransform.rect.yMax;

		StartCoroutine(EmitSome(tv));
	}
 
 
	IEnumerator EmitSome ( Vector2 position ) {
 
		for ( int i = 0; i < 3; i ++ ) {
			painIndicatorRectTransform.anchoredPosition = position;

			// now we need to figure out the rotation and set it.
			tRotation.x = 0;
			tRotation.y = 0;
			// Vector2.Angle is unsigned, from 0 to 180, so the angle is mirrored for positive x.
			// Position (-1, 0) gives 90 and (1, 0) gives 360 - 90 = 270, so left and right point
			// opposite ways.
			float angle = Vector2.Angle(Vector2.up, position);
			if (position.x > 0) {
				angle = 360f - angle;
			}
			tRotation.z = angle;
			painIndicatorRectTransform.localEulerAngles = tRotation;

			painIndicator.Emit (1);
			yield return new WaitForSeconds( 0.1f );
		}
 
	}
 
	void Start () {
		
	}

	// Update is called once per frame
	void Update () {
		
	}
}
