/*
 * Keeps a set of EntityStats whose colliders are inside this trigger, ignoring the parent object.
 * Trigger enter and exit add and remove entries. Every timeBetweenChecks seconds, Update prunes
 * entries that were destroyed, became inactive in the hierarchy, or whose ColliderProxy collider
 * object is inactive, because these leave without a trigger exit. Disabling the component empties
 * the set, and other code reads it through GetVisible and Contains.
 */
using UnityEngine;
using System.Collections.Generic;

public class EntityDetection : MonoBehaviour
{

    public float timeBetweenChecks = 0.25f;
    private float lastTimeChecked;
    /// <summary>
    /// Values are always null; the dictionary is used as a set.
    /// </summary>
    private Dictionary<EntityStats, object> objectsDetected = new Dictionary<EntityStats, object>();

    public bool printStateForDebug = false;

    void Start()
    {
        // A random offset spreads the first check across up to one interval.
        lastTimeChecked = Time.time + Random.Range(0f, timeBetweenChecks);
    }

    /// <summary>
    /// Removals are gathered here and applied after the loop, because removing from the dictionary
    /// while enumerating its keys throws.
    /// </summary>
    List<EntityStats> removeList = new List<EntityStats>();

    void Update()
    {
        if (Time.time < (lastTimeChecked + timeBetweenChecks))
        {
            return;
        }

        lastTimeChecked = Time.time;

        var visibles = GetVisible();
        foreach (EntityStats es in visibles)
        {
            // Unity's overloaded bool test also catches entries whose object has been destroyed.
            if (!es || !es.gameObject.activeInHierarchy)
            {
                removeList.Add(es);
                continue;
            }

            ColliderProxy cp = es.GetComponent<ColliderProxy>();
            if (cp && cp.collider)
            {
                if (!cp.collider.gameObject.activeSelf)
                {
                    removeList.Add(es);
                    continue;
                }
            }
        }

        if (removeList.Count > 0)
        {
            foreach (var r in removeList)
            {
                objectsDetected.Remove(r);
            }
            removeList.Clear();
        }
    }


    void OnDisable()
    {
        objectsDetected.Clear();
    }

    void OnTriggerEnter(Collider other)
    {
        // Skips the parent's own collider so the object does not detect itself.
        if (transform.parent && (other.gameObject == transform.parent.gameObject))
        {
            return;
        }

        EntityStats otherEntityStats = EntityStats.Get(other.gameObject);
        if (otherEntityStats == null)
        {
            return;
        }

        // The ContainsKey check prevents Add from throwing when a second collider of the same
        // entity enters.
        if (!objectsDetected.ContainsKey(otherEntityStats))
        {
            objectsDetected.Add(otherEntityStats, null);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (transform.parent && (other.gameObject == transform.parent.gameObject))
        {
            return;
        }

        EntityStats otherEntityStats = EntityStats.Get(other.gameObject);
        if (otherEntityStats == null)
        {
            return;
        }

        if (objectsDetected.ContainsKey(otherEntityStats))
        {
            // Leaving through any collider removes the entity, even if another of its colliders is
            // still inside.
            objectsDetected.Remove(otherEntityStats);
            if (printStateForDebug)
            {
                Debug.Log("EntityDetection lost " + other.gameObject.name);
            }
        }
    }

    /// <summary>
    /// Returns a live view of the keys, not a copy, so later adds and removes show through it.
    /// </summary>
    public Dictionary<EntityStats, object>.KeyCollection GetVisible()
    {
        return objectsDetected.Keys;
    }

    public bool Contains(EntityStats es)
    {
        return objectsDetected.ContainsKey(es);
    }
}
