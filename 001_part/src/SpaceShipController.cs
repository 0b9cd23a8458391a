using UnityEngine;

/// <summary>
/// The space ship above a level: its own camera (levels start on it), the telescreen camera, and
/// the particles shown when the player is beamed down.
/// </summary>
public class SpaceShipController : MonoBehaviour {
	private static SpaceShipController instance;

	public Camera camera;
	public Camera telescreenCamera;
	public ParticleSystem spawnParticles;

	void Awake() {
		instance = this;
	}

	public static SpaceShipController GetInstance() {
		return instance;
	}

	public void ShowSpawnParticles() {
		if (this.spawnParticles == null) {
			Debug.Log("WARNING: space ship has no spawn particles");
			return;
		}
		this.spawnParticles.Play();
	}
}
