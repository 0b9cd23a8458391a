using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Has no logic; only its NetworkSettings attribute is declared here.
/// </summary>
[NetworkSettings(channel=1)]
public class NetworkBehaviorExtensions : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	    				
	}
	
}
