/*
 * Shows a green or red bulb child for an on/off state that the server owns and syncs to clients.
 * The server sets isOn, and then both the client RPC and client start apply it to the bulbs.
 */
using UnityEngine;
using UnityEngine.Networking;

// The Flashing light things
public class AlertLightController : NetworkBehaviour
{
    public bool initiallyOn = false;

    [SyncVar]
    private bool isOn = false;
    private GameObject greenBulb;
    private GameObject redBulb;

    void Awake()
    {
        greenBulb = transform.Find("Green").gameObject;
        redBulb = transform.Find("Red").gameObject;
    }

    public override void OnStartServer()
    {
        isOn = initiallyOn;
    }

    public override void OnStartClient()
    {
        _SetBulb ();
    }

    [Server]
    public void TurnOn() {
        isOn = true;
        RpcSetBulb ();
    }

    [Server]
    public void TurnOff() {
        isOn = false;
        RpcSetBulb ();
    }

    [ClientRpc]
    void RpcSetBulb() {
        _SetBulb ();
    }

    private void _SetBulb()
    {
        // Exactly one bulb is active at a time: green when on, red when off.
        greenBulb.SetActive (isOn);
        redBulb.SetActive (!isOn);
    }
}
