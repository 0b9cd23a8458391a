/*
 * Logs m as an error when c is false while debugMode is set; execution carries on.
 */
using UnityEngine;

public class Assert : MonoBehaviour {

    private static bool debugMode = true;

	public static void assert(bool c, string m)
    {
        if (debugMode && !c)
        {
            Debug.LogError(m);
        }
    }
}
