// Stand-in for FORGE3D's F3DProjectile as the game customised it: holds its origin; no flight or hit test.
using UnityEngine;

public class F3DProjectile : MonoBehaviour {
	public enum BodyType {
		Normal
	}

	// The game's EntityStats and ShootingController live in the Game assembly, which Stubs cannot reference; the game only writes these.
	public MonoBehaviour originEntityStats;
	public MonoBehaviour originShootingController;

	public void SetBodyType(BodyType bodyType) {
	}
}
