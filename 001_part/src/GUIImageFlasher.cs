/*
 * Blinks the attached Image after Go, keeping it on for secondsOn and off for secondsOff, then
 * leaves it lit once timeUntilAlwaysOn seconds have passed; Hide turns it off and stops the
 * blinking.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIImageFlasher : MonoBehaviour
{
	public float secondsOn = 0.1f;
	public float secondsOff = 0.1f;
	public float timeUntilAlwaysOn = 1.5f;

	private Image image;
	private float startTime;
	private float lastTime;

	void Awake() {
		image = GetComponent<Image> ();
		Hide ();
	}
	void Start ()
	{
	}

	public void Go() {
		startTime = Time.realtimeSinceStartup;
	}

	public void Hide() {
		image.enabled = false;
		startTime = 0f;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// A startTime of zero means idle; Hide sets it, and so does the blinking settling into
		// always on.
		if (startTime == 0) {
			//Don't do anything
			return;
		}

		if (image.enabled && Time.realtimeSinceStartup - lastTime > secondsOn) {
			image.enabled = false;
			lastTime = Time.realtimeSinceStartup;
		} else if (!image.enabled && Time.realtimeSinceStartup - lastTime > secondsOff) {
			image.enabled = true;
			lastTime = Time.realtimeSinceStartup;
		}


		if (Time.realtimeSinceStartup - startTime > timeUntilAlwaysOn) {
			image.enabled = true;
			startTime = 0f;
		}
	}
}
