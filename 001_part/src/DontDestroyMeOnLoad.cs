/*
 * Keeps one instance across scene loads and destroys any extra copies.
 */
using UnityEngine;

public class DontDestroyMeOnLoad : MonoBehaviour {

	// Use this for initialization
	void Awake () {
	 	DontDestroyOnLoad( this );
		
		if (FindObjectsOfType(GetType ()).Length > 1) {
                Destroy(gameObject);
        }
	}
}
