/*
 * Extends Vector3 with a signed angle, measured against the side given by Cross(normal,
 * referenceVector).
 */
using UnityEngine;
 
public static class Vector3Extensions {
 
    public static float SignedVectorAngle(this Vector3 referenceVector, Vector3 otherVector, Vector3 normal)
    {
        var perpVector = Vector3.Cross(normal, referenceVector);
        var angle = Vector3.Angle(referenceVector, otherVector);
        // The unsigned angle is negated when otherVector lies opposite perpVector. Mathf.Sign(0)
        // is 1, so a zero dot product keeps it positive.
        angle *= Mathf.Sign(Vector3.Dot(perpVector, otherVector));
 
        return angle;
    }
 
}
