/*
 * Sets the object's starting Euler angles once, then each frame spins it in place about
 * rotateAbout at speed degrees per second.
 */
using UnityEngine;

public class CameraDreamyRotation : MonoBehaviour {

    public float speed = 45.0f;
    public Vector3 rotateAbout = new Vector3(1.0f, 1.0f, 0.0f);
    public Vector3 startRotation = Vector3.zero;

    private void Start()
    {
        transform.eulerAngles = startRotation;
    }

    // Update is called once per frame
    void Update () {
        transform.RotateAround(transform.position, rotateAbout, Time.deltaTime * speed);	
	}
}
