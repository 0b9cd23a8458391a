/*
 * Swings a door between its starting rotation and the rotation of a target transform. Open and
 * Close only set a flag, and Update rotates toward the chosen end at speed degrees per second. For
 * example, a 90-degree swing at the default 45 takes two seconds. With keepGoing set, reaching
 * either end flips the flag, so the door keeps swinging back and forth.
 */
using UnityEngine;

public class SuperTankEngineDoor : MonoBehaviour
{

    private Quaternion initialRotation;
    public Transform targetTransform;
    private Quaternion targetRotation;
    public float speed = 45.0f;
    private bool open;
    public bool keepGoing;
    // Use this for initialization
    void Start()
    {
        initialRotation = transform.rotation;

        targetRotation = targetTransform.rotation;
    }

    // Update is called once per frame
    void Update()
    {
        if (open)
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, Time.deltaTime * speed);

            if (keepGoing)
            {
                if (transform.rotation == targetRotation)
                {
                    open = false;
                }
            }
        }
        else
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, initialRotation, Time.deltaTime * speed);

            if (keepGoing)
            {
                if (transform.rotation == initialRotation)
                {
                    open = true;
                }
            }
        }
    }

    public void Open()
    {
        open = true;
    }

    public void Close()
    {
        open = false;
    }
}
