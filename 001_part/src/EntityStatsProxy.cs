/*
 * Points this object at another object's stats for EntityStats.Get lookups.
 */
using UnityEngine;
using UnityEngine.Networking;

public class EntityStatsProxy : MonoBehaviour
{
	public EntityStats entityStats;
}
