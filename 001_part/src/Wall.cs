using UnityEngine;

// Marks a collider as a wall: walking NPCs turn round on it and do not count it as ground.
public class Wall : MonoBehaviour {
}
