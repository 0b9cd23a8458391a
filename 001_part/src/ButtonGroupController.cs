/*
 * Server-side combination lock whose buttons must be pressed in array order. Each reported press
 * is checked against the next expected button. Completing the sequence plays a sound and fires
 * allButtonsPushedServer. A wrong press restarts the count, fires wrongButtonsPushedServer and
 * releases every button a second later.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using DarkTonic.MasterAudio;

public class ButtonGroupController : NetworkBehaviour {

	public ButtonController[] buttonControllers;
	public UnityEvent allButtonsPushedServer;
	public UnityEvent wrongButtonsPushedServer;

	/// <summary>
	/// Index of the next button expected in buttonControllers.
	/// </summary>
	private int buttonsSuccessfullyPushed=0;

	void Awake(){
	}

	public override void OnStartServer(){
		ResetAllButtons ();
	}

	[Server]
	private IEnumerator _ResetAllButtonsSoon(){
		yield return new WaitForSeconds (1);
		ResetAllButtons ();
	}

	[Server]
	private void ResetAllButtons(){
		foreach (ButtonController buttonController in buttonControllers) {
			buttonController.SetButtonState (ButtonController.ButtonState.NotPressed);
		}
	}

	//Called by ButtonController
	public void NotifyButtonPressed(ButtonController pusher){
		// With buttons A, B, C, pressing A moves the count to 1; pressing C next resets it to 0,
		// because C is not B.
		if (buttonControllers [buttonsSuccessfullyPushed] == pusher) {
			buttonsSuccessfullyPushed++;
			if (buttonControllers.Length == buttonsSuccessfullyPushed) {
				MasterAudio.PlaySound3DAtTransformAndForget("Common - Effects",transform,1f,null,0f,"Access Granted");
				allButtonsPushedServer.Invoke ();
			}
		} else {
			buttonsSuccessfullyPushed = 0;
			StartCoroutine (_ResetAllButtonsSoon ());
			wrongButtonsPushedServer.Invoke ();
		}
	}


	void OnDrawGizmos(){
		Gizmos.DrawIcon (transform.position,"Icon-Create-New.png", true);
		if (buttonControllers != null) {
			foreach (ButtonController but in buttonControllers) {
				if (but == null) {
					continue;
				}
				Gizmos.color=Color.green;
				Gizmos.DrawLine(transform.position, but.transform.position);
			}
		}
	}
}
