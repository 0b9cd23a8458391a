using UnityEngine;

/// <summary>
/// Enemy helicopter AI on the server: flies the HelicopterController on this object toward its
/// target. An attack target is shot at every timeBetweenShots once it is within
/// inRangeOfEnemyDistance, and dropped when it gets farther than enemyLostDistance. A go-to target
/// is only flown to.
/// </summary>
public class npc_HeliController : MonoBehaviour
{
	public float timeBetweenShots = 1f;
	public float inRangeOfEnemyDistance = 12f;
	public float enemyLostDistance = 50f;

	private HelicopterController heliController;
	private ShootingController shootingController;
	private GameObject target;
	private bool attackTarget;
	private float lastShotTime;

	void Awake() {
		this.heliController = GetComponent<HelicopterController>();
		this.shootingController = GetComponent<ShootingController>();
	}

	public void AttackTarget(GameObject target) {
		this.target = target;
		this.attackTarget = true;
	}

	public void GoToTarget(GameObject target) {
		this.target = target;
		this.attackTarget = false;
	}

	void Update() {
		if (this.target == null) {
			return;
		}
		if (this.heliController.isDead) {
			return;
		}

		Vector3 heading = this.target.transform.position - this.transform.position;
		Vector2 heading2D = new Vector2(heading.x, heading.y);
		float distance = heading2D.magnitude;

		if (this.attackTarget && distance > this.enemyLostDistance) {
			Debug.Log(this.name + " lost " + this.target.name);
			this.target = null;
			this.heliController.Move(Vector2.zero);
			return;
		}

		if (distance > this.inRangeOfEnemyDistance) {
			this.heliController.Move(heading2D.normalized);
			return;
		}

		// In range: hover here, and shoot if this is an attack.
		this.heliController.Move(Vector2.zero);
		if (this.attackTarget && Time.time - this.lastShotTime >= this.timeBetweenShots && this.shootingController.CanShoot()) {
			this.lastShotTime = Time.time;
			this.shootingController.ShootAt(this.target.transform);
		}
	}
}
