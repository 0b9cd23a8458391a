using UnityEngine;

// Marks a unit as a nuke truck; levels look for it to find trucks heading for the enemy base.
public class npc_NukeTruckController : MonoBehaviour {
}
