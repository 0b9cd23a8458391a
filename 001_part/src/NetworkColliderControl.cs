/*
 * Lets server code switch this object's collider on or off. A call where no server is active logs
 * a warning and changes nothing, and the change is a plain local assignment.
 */
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings(channel = 1)]
public class NetworkColliderControl : NetworkBehaviour {
    Collider collider;

    void Awake() {
        collider = GetComponent<Collider>();
        Assert.assert(collider != null, "collider != null");
    }

    [Server]
    public void SetColliderState(bool enabled) {
        if (!NetworkServer.active) {
            Debug.LogWarning("[Server] function 'System.Void NetworkColliderControl::SetColliderState(System.Boolean)' called on client");
            return;
        }
        collider.enabled = enabled;
    }
}
