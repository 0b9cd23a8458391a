/*
 * Empty component: Start and Update do nothing, and it holds no state.
 */
using UnityEngine;

public class SinglePlayerOnly : MonoBehaviour {

	void Start () {
	}

	void Update () {
	}
}
