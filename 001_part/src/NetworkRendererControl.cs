/*
 * Lets the server show or hide a renderer, and optionally the whole GameObject, on itself and on
 * every client. SetRendererState does nothing off the server; otherwise it applies the state
 * locally and sends it out through RpcSetRendererState.
 */
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings(channel = 1)]
public class NetworkRendererControl : NetworkBehaviour {
    public bool setEnableDisable;

    Renderer renderer;

    void Awake() {
        renderer = GetComponent<Renderer>();

        if (renderer == null) {
            renderer = GetComponent<SpriteRenderer>();
        }

        Assert.assert(renderer != null, "renderer != null");
    }

    public void SetRendererState(bool enabled) {
        if (!isServer) {
            return;
        }

        ServerSetRendererState(enabled);
    }

    [Server]
    void ServerSetRendererState(bool enabled) {
        // The truth check skips a renderer destroyed since Awake, since destroyed Unity objects
        // compare false.
        if (renderer) {
            renderer.enabled = enabled;
        }

        if (setEnableDisable) {
            gameObject.SetActive(enabled);
        }

        RpcSetRendererState(enabled);
    }

    [ClientRpc]
    void RpcSetRendererState(bool enabled)
    {
        if (setEnableDisable) {
            gameObject.SetActive(enabled);
        }

        if (renderer)
        {
            renderer.enabled = enabled;
        }
    }
}
