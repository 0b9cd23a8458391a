using UnityEngine;

/// <summary>
/// The super tank boss. Its Mover drives it; once Play is called its guns shoot at the local
/// player every timeBetweenShots while the player is within attackRange. When its health runs out
/// the level is told "OnWin".
/// </summary>
public class npc_SuperTank : MonoBehaviour
{
	public float timeBetweenShots = 1.5f;
	public float attackRange = 40f;

	private ShootingController[] guns;
	private bool isPlaying;
	private bool isDead;
	private float lastShotTime;

	void Awake() {
		this.guns = GetComponentsInChildren<ShootingController>();
	}

	public void Play() {
		Debug.Log("Super tank playing");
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
		if ((player.transform.position - this.transform.position).magnitude > this.attackRange) {
			return;
		}
		if (Time.time - this.lastShotTime < this.timeBetweenShots) {
			return;
		}
		this.lastShotTime = Time.time;
		foreach (ShootingController gun in this.guns) {
			if (gun.CanShoot()) {
				gun.ShootAt(player.transform);
			}
		}
	}

	void OnHealthExhausted() {
		if (this.isDead) {
			return;
		}
		this.isDead = true;
		this.isPlaying = false;
		GetComponent<Mover>().SetIsPlaying(false);
		GamePlayManagement.GetInstance().SendMessage("OnWin", SendMessageOptions.DontRequireReceiver);
	}
}
