/*
 * Marks a spawn point with a reference mesh, a shrunk flag and a required ColorGrade, and draws it
 * in the editor as a yellow box with a red forward line.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Spawn : NetworkBehaviour {

	public GameObject referenceHeliMesh;
	public bool isShrunk;
	public ColorGrade colorGrade;

	// Use this for initialization
	void Awake () {
		Assert.assert(colorGrade != null, gameObject.name + ": colorGrade != null");
	}

	/// <summary>
	/// The box is 11 by 5 by 5 world units, centred on the position, and the line runs 6 units
	/// along the local forward direction.
	/// </summary>
	Vector3 gizmoCube = new Vector3(11, 5, 5);
	void OnDrawGizmos() {
		Gizmos.color = new Color(1, 1, 0, 0.8f);
		Gizmos.DrawCube(transform.position, gizmoCube);
		Gizmos.color = new Color(1, 0, 0, 0.8f);
		Gizmos.DrawLine(transform.position, transform.position + transform.TransformDirection(Vector3.forward )* 6);
	}
}
