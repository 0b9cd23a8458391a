using UnityEngine;

/// <summary>
/// Colour grading volume placed with a spawn point; Spawn only checks that one is assigned.
/// </summary>
public class ColorGrade : MonoBehaviour {
}
