using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Spawns prefabToSpawn at this transform on the server and tells the new object which spawner
/// made it ("OnNPCSpawned"), so it can ask for a respawn when it dies.
/// </summary>
public class NPCSpawn : MonoBehaviour
{
	public GameObject prefabToSpawn;
	public float respawnDelay = 5f;

	public void ForceSpawnNow() {
		this.ForceSpawnNowWithReturn();
	}

	public GameObject ForceSpawnNowWithReturn() {
		GameObject spawned = Instantiate(this.prefabToSpawn, this.transform.position, this.transform.rotation);
		NetworkServer.Spawn(spawned);
		spawned.SendMessage("OnNPCSpawned", this.gameObject, SendMessageOptions.DontRequireReceiver);
		return spawned;
	}

	/// <summary>
	/// Spawns a new one after respawnDelay seconds.
	/// </summary>
	public void RequestRespawn() {
		// The spawner may be going away with the scene; then there is nothing to respawn into.
		if (!this.isActiveAndEnabled) {
			return;
		}
		StartCoroutine(this._RespawnSoon());
	}

	IEnumerator _RespawnSoon() {
		yield return new WaitForSeconds(this.respawnDelay);
		this.ForceSpawnNow();
	}
}
