/*
 * Turns off the TerrainCollider on this GameObject as soon as the object awakes.
 */
using UnityEngine;

// Attach this script as a parent to a Terrain
///-------------------------------------------------------------------
public class DisableTerrainColliderAtRuntime : MonoBehaviour
///-------------------------------------------------------------------
{
    ///-------------------------------------------------------------------
    void Awake()
    ///-------------------------------------------------------------------
    {
        GetComponent<TerrainCollider>().enabled = false;
    }
	
}
