/*
 * Server-side switch that, on each state change, moves its Body between two Mover waypoints, swaps
 * its material, plays a sound and fires UnityEvents. OnTrigger turns an activation into a state
 * according to buttonPressType. Update releases momentary presses after their delay, and Reset
 * restores the configured start state. SetButtonState is the one place that applies a change, and
 * it runs on the server only.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using DarkTonic.MasterAudio;

public class ButtonController : NetworkBehaviour {

    
	public enum ButtonPressType{
		MomentaryPress,
		PressAndStay,
		UnpressAndStay,
		ToggleAndStay
	}

	public enum ButtonState{
		Pressed=1,
		NotPressed=2
	}
	public Material normalMaterial;
	public Material pressedMaterial;

	public UnityEvent OnPressedServer;
	public UnityEvent OnUnpressedServer;

	public ButtonPressedDynamicEvent OnDynamicPressedServer;

	private GameObject body;
	private Mover mover;
	/// <summary>
	/// Defaults to 0, which matches neither ButtonState member, so the first SetButtonState call
	/// always goes through.
	/// </summary>
	private ButtonState currentButtonState;

	public float momentaryLengthOfTime;

	public float timeToWaitUntilNextChange = 1f;
	/// <summary>
	/// Starts far in the past so the first toggle is not held back by the cooldown.
	/// </summary>
	private float timeLastChanged = -10000f;
	public ButtonState initialButtonState=ButtonState.NotPressed;
	public ButtonPressType buttonPressType=ButtonPressType.PressAndStay;

	private float timeMomentaryPressed = -10000f;

	public string pressedSoundGroup = "Less Common - Building - Button";
	public string pressedSoundVariation = "Press";
	public string unpressedSoundGroup = "Less Common - Building - Button";
	public string unpressedSoundVariation = "Unpress";

	void Awake(){
		body = transform.Find ("Body").gameObject;

		mover = body.GetComponent<Mover>();
		Assert.assert (mover != null, "mover != null");
		Assert.assert (normalMaterial != null, "normalMaterial != null");
		Assert.assert (pressedMaterial != null, "pressedMaterial != null");
	}

	public override void OnStartServer(){
		SetButtonState (initialButtonState);
	}

	[Server]
	public void SetButtonState(ButtonState newButtonState){
		// An unchanged state returns early, so repeated presses do not fire events or sounds
		// again.
		if (currentButtonState == newButtonState) {
			return;
		}
		currentButtonState = newButtonState;

		if (currentButtonState == ButtonState.Pressed) {
			// Waypoint 1 is the pressed position and 0 the unpressed one; initialWaypoint is kept
			// in step with it.
			mover.initialWaypoint = 1;
			mover.GoToWaypoint (1);
			OnPressedServer.Invoke();
			// Passes this button to listeners so they can tell which one fired.
			OnDynamicPressedServer.Invoke(this);
			body.GetComponent<MeshRenderer> ().material = pressedMaterial;

			if(pressedSoundGroup!=string.Empty && pressedSoundVariation!=null) {
				MasterAudio.PlaySound3DAtTransformAndForget(pressedSoundGroup,transform,1f,null,0f,pressedSoundVariation);
			}
		} else if (currentButtonState == ButtonState.NotPressed) {
			mover.initialWaypoint = 0;
			mover.GoToWaypoint (0);
			OnUnpressedServer.Invoke();
			body.GetComponent<MeshRenderer>().material = normalMaterial;

			if(unpressedSoundGroup != string.Empty && unpressedSoundVariation != null) {
				MasterAudio.PlaySound3DAtTransformAndForget(unpressedSoundGroup,transform,1f,null,0f,unpressedSoundVariation);
			}
		} else {
			Debug.LogError ("Unimplemented");
		}
		timeLastChanged = Time.time;
	}

	public void OnTrigger(){
		if (!isServer) {
			return;
		}
		if (buttonPressType == ButtonPressType.PressAndStay) {
			SetButtonState (ButtonState.Pressed);
		} else if (buttonPressType == ButtonPressType.UnpressAndStay) {
			SetButtonState (ButtonState.NotPressed);
		} else if (buttonPressType == ButtonPressType.MomentaryPress) {
			// Triggering again while still pressed changes nothing in SetButtonState but restarts
			// both timers, which extends the press.
			SetButtonState (ButtonState.Pressed);

			timeLastChanged = Time.time;
			timeMomentaryPressed = Time.time;
		} else if (buttonPressType == ButtonPressType.ToggleAndStay) {
			// Example: with timeToWaitUntilNextChange 1 and a change at t=5, a trigger at 5.8 is
			// ignored and one at 6.1 flips the state.
			if (Time.time > timeLastChanged + timeToWaitUntilNextChange) {
				SetButtonState(currentButtonState == ButtonState.NotPressed ? ButtonState.Pressed : ButtonState.NotPressed);
			}
		}
	}

	void Update(){
		if (!isServer) {
			return;
		}
		if ((buttonPressType == ButtonPressType.MomentaryPress) && (currentButtonState == ButtonState.Pressed)) {
			// Release comes at the later of the cooldown and momentaryLengthOfTime after the
			// press. With 1 and 3, a press at t=10 is released on the first frame at or after
			// t=13.
			if (Time.time >= timeLastChanged + timeToWaitUntilNextChange) {
				if (Time.time >= timeMomentaryPressed + momentaryLengthOfTime) {
					SetButtonState (ButtonState.NotPressed);
				}
			}
		}
	}

	public void Reset(){
		SetButtonState (initialButtonState);
	}
}
