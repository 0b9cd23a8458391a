/*
 * Records every object that reports it is triggering, and once each object in gameObjectsRequired
 * is among them, invokes OnStartTriggeringServer and plays a 3D sound at this transform. Each
 * triggerer is one dictionary key, so repeated starts from one object count once and a single stop
 * removes it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using DarkTonic.MasterAudio;

public class MultiTriggerController : MonoBehaviour {
    public GameObject[] gameObjectsRequired;

    public UnityEvent OnStartTriggeringServer;
    public UnityEvent OnStopTriggeringServer;

    Dictionary<GameObject, bool> gameObjectsTriggering = new Dictionary<GameObject, bool>();

    public void StartBeingTriggered(GameObject triggerer) {
        if (!gameObjectsTriggering.ContainsKey(triggerer)) {
            gameObjectsTriggering.Add(triggerer, true);
        }

        foreach (GameObject go in gameObjectsRequired) {
            if (!gameObjectsTriggering.ContainsKey(go)) {
                return;
            }
        }

        OnStartTriggeringServer.Invoke();
        MasterAudio.PlaySound3DAtTransformAndForget("Common - Effects", transform, 1.0f, null, 0.0f, "Access Granted");
    }

    public void StopBeingTriggered(GameObject triggerer) {
        if (gameObjectsTriggering.ContainsKey(triggerer)) {
            gameObjectsTriggering.Remove(triggerer);
        }

        // After a removal, the stop event fires whenever any required object is absent. With an
        // empty gameObjectsRequired it never fires, and every start call fires the start event.
        foreach (GameObject go in gameObjectsRequired) {
            if (!gameObjectsTriggering.ContainsKey(go)) {
                OnStopTriggeringServer.Invoke();
                return;
            }
        }
    }
}
