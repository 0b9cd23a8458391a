using UnityEngine;

/// <summary>
/// The visual body of a ship (ShipInfo.bodyPrefab): where the hat and cigar sit, the yaw angles
/// for facing left and right, and the tractor beam grabber.
/// </summary>
public class HelicopterBody : MonoBehaviour {
	public Transform hatTransform;
	public Transform cigarTransform;
	// Yaw in degrees; facing right is the smaller angle, so turning right to left passes 180.
	public int facingLeftAngle = 270;
	public int facingRightAngle = 90;
	public GameObject tractorBeamGrabber;
}
