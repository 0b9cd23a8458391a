/*
 * Sizes this object's BoxCollider in Awake so that it encloses every child BoxCollider, padded by
 * inflateSizeBy on each side.
 */
using UnityEngine;

public class WrapColliderAroundChildrenColliders : MonoBehaviour
{
    public float inflateSizeBy = 1.0f;

    // Use this for initialization
    void Awake()
    {
        Vector3 inf = new Vector3(inflateSizeBy, inflateSizeBy, inflateSizeBy);
        BoxCollider bc = gameObject.GetComponent<BoxCollider>();
       
        Vector3 minBound = Vector3.zero;
        Vector3 maxBound = Vector3.zero;

        // The flag seeds the bounds from the first child, so the zero starting values don't pull
        // the box toward the origin. With no child colliders, the size is just twice the padding.
        bool start = true;
        foreach (BoxCollider col in transform.GetComponentsInChildren<BoxCollider>())
        {                      
            // GetComponentsInChildren also returns this object's own collider, which is skipped
            // here.
            if (col.transform == transform)
            {
                continue;
            }

            if (!start)
            {
                minBound = Vector3.Min(minBound, col.bounds.min);
            }
            else
            {
                minBound = col.bounds.min;
            }

            if (!start)
            {
                maxBound = Vector3.Max(maxBound, col.bounds.max);
            }
            else
            {
                maxBound = col.bounds.max;
            }
            start = false;
        }

        // Padding is added on both sides, so children spanning (0,0,0) to (4,2,2) with inflation 1
        // give a size of (6,4,4).
        bc.size = maxBound + inf - (minBound - inf);

        // The world-space midpoint, (2,1,1) in the example above, is made relative by subtracting
        // the object's position.
        bc.center = Vector3.Lerp(minBound, maxBound, .5f) - transform.position;
       
    }
   
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
