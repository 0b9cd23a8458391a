/*
 * Turns repeated hack pulses from npc_engineer objects into server-side start and stop events.
 * OnBeingHacked records a pulse when the station can be hacked and the engineer's team passes the
 * filter. On the server, Update turns pulses into edges: a start when beingHacked becomes true,
 * and a stop after timeTilHackingStops seconds pass without a pulse. Start and stop add or remove
 * the reporting object in a dictionary. Server UnityEvents and ClientRpcs fire only when that
 * dictionary goes from empty to non-empty or back to empty. The RPCs invoke the local events and
 * play sounds on clients.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Networking;
using DarkTonic.MasterAudio;

public class EngineerStation : NetworkBehaviour {

    public HackingUnityEvent OnStartedBeingHackedServer;
    public HackingUnityEvent OnStoppedBeingHackedServer;
    public UnityEvent OnStartedBeingHacked;
    public UnityEvent OnStoppedBeingHacked;

    public UnityEvent OnStartedBeingHackedLocal;
    public UnityEvent OnStoppedBeingHackedLocal;

    /// <summary>
    /// Grace period in seconds; pulses must arrive more often than this or the server reports a
    /// stop.
    /// </summary>
    public float timeTilHackingStops = 0.25f;

    private bool beingHacked = false;
    private bool wasBeingHacked = false;
    private GameObject hackingGameObject;
    public int[] teamsWhoCanHackMe;
    private float lastHackTime = 0f;

    public bool canBeHacked = true;

    /// <summary>
    /// Used as a set of reporting hackers; the value is the time the entry was added.
    /// </summary>
    private Dictionary<GameObject, double> gameObjectsToLastTimeBeingHacked = new Dictionary<GameObject, double>();

    public void OnBeingHacked(npc_engineer hackingEngineer) {

        if (canBeHacked == false) return;

        // An empty team list lets any team hack. Otherwise the engineer's team must be listed:
        // with teams {2}, an engineer on team 1 is ignored.
        bool canHackMe = teamsWhoCanHackMe.Length == 0;
        foreach (int team in teamsWhoCanHackMe) {

            if (hackingEngineer.GetComponent<EntityStats>().team == team) {
                canHackMe = true;
                break;
            }

        }

        if (canHackMe == false) return;

        beingHacked = true;
        // Only the latest caller is stored, and that object is reported on both start and stop.
        hackingGameObject = hackingEngineer.gameObject;
        lastHackTime = Time.time;

    }

    public Dictionary<GameObject, double>.KeyCollection GetHackingGameObjects() {
        return gameObjectsToLastTimeBeingHacked.Keys;
    }

    [Server]
    void ServerOnLocallyStartedBeingHacked(GameObject gameObjectReportingStartHacking) {
        // Checked before the add, so the start events fire only for the first hacker.
        if (gameObjectsToLastTimeBeingHacked.Count == 0) {
            OnStartedBeingHacked.Invoke();
            OnStartedBeingHackedServer.Invoke(gameObjectReportingStartHacking.GetComponent< npc_engineer >(), this);
            RpcOnStartedBeingHacked();
        }
        
        // A repeat report from the same object is ignored.
        if (gameObjectsToLastTimeBeingHacked.ContainsKey(gameObjectReportingStartHacking) == false) {
            gameObjectsToLastTimeBeingHacked.Add(gameObjectReportingStartHacking, Time.time);
        }
        
    }

    [Server]
    void ServerOnLocallyStoppedBeingHacked(GameObject gameObjectReportingStopHacking) {
        if (gameObjectsToLastTimeBeingHacked.ContainsKey(gameObjectReportingStopHacking)) {
            gameObjectsToLastTimeBeingHacked.Remove(gameObjectReportingStopHacking);
        }

        // Checked after the removal, so the stop events fire only once the last hacker is gone.
        if(gameObjectsToLastTimeBeingHacked.Count == 0) {
            OnStoppedBeingHacked.Invoke();
            OnStoppedBeingHackedServer.Invoke(gameObjectReportingStopHacking.GetComponent< npc_engineer >(), this);
            RpcOnStoppedBeingHacked();
        }        
    }

    [ClientRpc]
    void RpcOnStartedBeingHacked() {
        OnStartedBeingHackedLocal.Invoke();
        MasterAudio.PlaySound3DAtTransformAndForget("Less Common - Building - Engineering Station", transform, 1f, null, 0f, "Start Being Hacked");
    }

    [ClientRpc]
    void RpcOnStoppedBeingHacked() {
        OnStoppedBeingHackedLocal.Invoke();
        MasterAudio.PlaySound3DAtTransformAndForget("Less Common - Building - Engineering Station", transform, 1f, null, 0f, "Stop Being Hacked");
    }

    void Update() {
        if (isServer == false) return;

        // Three states: a rising edge reports start, a falling edge reports stop, and a timeout
        // clears beingHacked. With the last pulse at t = 10 and a 0.25 timeout, beingHacked clears
        // after t = 10.25 and the stop is reported on the next frame.
        if (wasBeingHacked == false && beingHacked) {
            this.ServerOnLocallyStartedBeingHacked(hackingGameObject);
            wasBeingHacked = true;
        } else if (wasBeingHacked && beingHacked == false) {
            this.ServerOnLocallyStoppedBeingHacked(hackingGameObject);
            wasBeingHacked = false;
        } else if (beingHacked && Time.time - lastHackTime > timeTilHackingStops) {
            beingHacked = false;
        }
    }

    public void SetCanBeHacked(bool canBeHacked) {
        this.canBeHacked = canBeHacked;
    }
}
