/*
 * Switches named components on this object on or off depending on whether the local player is
 * within distance. Awake resolves the names to MonoBehaviours once. Start disables the script
 * unless the game is single-player and the scene flag disableUnseenEntities is set. Update checks
 * the squared distance every checkRate seconds and writes enabled only when the in-range state
 * changes, or on the first check.
 */
using UnityEngine;
using UnityEngine.Networking;

public class EnableOnlyWhenNear : MonoBehaviour {
    public float distance = 25f;
    /// <summary>
    /// Squared radius, so no square root is needed: 25 becomes 625.
    /// </summary>
    private float distance2;
    public float checkRate = 0.5f;
    private float lastCheck = 0f;
    public string[] componentsAffected;
    private MonoBehaviour[] componentsAffectedCached;

    public float delayOutOfRangeDisablingBy;
    bool inEnabledMode = false;
    bool neverExecuted = true;

    void Awake() {
        distance2 = distance * distance;
        // A zero delay is treated as unset and replaced with 0.1 seconds.
        if (delayOutOfRangeDisablingBy == 0) delayOutOfRangeDisablingBy = 0.1f;
        // Spreads first checks by a random 0 to 2 * checkRate seconds plus the delay; a check runs
        // once Time.time passes lastCheck + checkRate.
        lastCheck = Time.time + Random.Range(0, checkRate * 2) + delayOutOfRangeDisablingBy;

        componentsAffectedCached = new MonoBehaviour[componentsAffected.Length];
        for (int i = 0; i < componentsAffected.Length; i++) {
            string component = componentsAffected[i];
            var c = GetComponent(component);
            if (c == null) {
                Debug.LogError("EnableOnlyWhenNear for " + gameObject.name + " could not find component " + component);
            }

            // Missing components, or ones that are not MonoBehaviours, become null and are skipped
            // in Update.
            componentsAffectedCached[i] = c as MonoBehaviour;
        }
    }

    void Start() {
        // Once disabled here, Update never runs, so the affected components keep their current
        // state.
        if (MultiplayerManagement.GetInstance().IsSinglePlayerMode() == false) {
            this.enabled = false;
        }

        if (SceneManagement.GetInstance().disableUnseenEntities == false) {
            this.enabled = false;
        }
    }

    void Update() {
        if (lastCheck + checkRate < Time.time) {
            lastCheck = Time.time;

            HelicopterController hc = SceneManagement.GetInstance().localPlayer;
            // Does nothing when there is no local player or when this object is the player.
            if (hc == null || hc.gameObject == gameObject) return;
            bool newMode = (hc.transform.position - transform.position).sqrMagnitude < distance2;
            // neverExecuted forces the first check to apply its result, so objects that start out
            // of range are disabled even though inEnabledMode already reads false.
            if (newMode == inEnabledMode && neverExecuted == false) return;
            neverExecuted = false;
            inEnabledMode = newMode;

            foreach (var c in componentsAffectedCached) {
                if (c == null) continue;
                c.enabled = newMode;
            }
        }
    }

    void OnDrawGizmosSelected() {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, distance);
    }
}
