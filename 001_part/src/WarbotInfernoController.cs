using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// One of the warbot bosses. It waits until StartPlaying, then walks toward the local player at
/// moveSpeed and shoots at it every timeBetweenShots once within attackRange. When its health runs
/// out the level is told "OnWarbotKilled" and the warbot is removed.
/// </summary>
public class WarbotInfernoController : MonoBehaviour
{
	public float moveSpeed = 3f;
	public float attackRange = 25f;
	public float timeBetweenShots = 1f;

	private ShootingController shootingController;
	private bool isPlaying;
	private bool isDead;
	private float lastShotTime;

	void Awake() {
		this.shootingController = GetComponentInChildren<ShootingController>();
	}

	public void StartPlaying() {
		Debug.Log(this.name + " starts playing");
		this.isPlaying = true;
	}

	void Update() {
		if (!this.isPlaying || this.isDead) {
			return;
		}
		HelicopterController player = SceneManagement.GetInstance().localPlayer;
		if (player == null || player.isDead) {
			return;
		}

		// Walks along x only, staying on its ground.
		Vector3 heading = player.transform.position - this.transform.position;
		Vector3 position = this.transform.position;
		position.x = Mathf.MoveTowards(position.x, player.transform.position.x, this.moveSpeed * Time.deltaTime);
		this.transform.position = position;

		if (heading.magnitude <= this.attackRange && Time.time - this.lastShotTime >= this.timeBetweenShots && this.shootingController.CanShoot()) {
			this.lastShotTime = Time.time;
			this.shootingController.ShootAt(player.transform);
		}
	}

	void OnHealthExhausted() {
		if (this.isDead) {
			return;
		}
		this.isDead = true;
		this.isPlaying = false;
		GamePlayManagement.GetInstance().SendMessage("OnWarbotKilled", SendMessageOptions.DontRequireReceiver);
		NetworkServer.Destroy(this.gameObject);
	}
}
