/*
 * Keeps one scene-wide instance that collects every Collider under this object in Awake and later
 * turns all of their GameObjects on or off together: passing true activates them and passing false
 * deactivates them.
 */
using System.Collections.Generic;
using UnityEngine;

// used for ShrinkerGrowerController 
public class ShrinkerGrowerColliderController : MonoBehaviour {

    static ShrinkerGrowerColliderController instance;

    LinkedList<Collider> children;

    public static ShrinkerGrowerColliderController GetInstance() {
        return instance;
    }

    private void Awake() {
        // A second instance only logs an error and then replaces the first one as the shared
        // instance.
        if (instance != null) {
            Debug.LogError("There should only be one ShrinkerGrowerColliderController!");
        }
        instance = this;

        children = new LinkedList<Collider>();
        Collider[] col = transform.GetComponentsInChildren<Collider>();
        foreach (Collider c in col) {
            children.AddLast(c);
        }
    }

    public void OnLocalPlayerGrowOrShrink(bool grow) {
        foreach (Collider child in children) {
            child.gameObject.SetActive(grow);
        }
    }
}
