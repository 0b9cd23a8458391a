using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A helicopter, the player's or a computer-flown one: velocity from a stick input, yaw to face
/// left or right, tilt from horizontal speed, lives and respawning at the team's spawn, the hat,
/// and what the tractor beam carries.
/// </summary>
public class HelicopterController : NetworkBehaviour {

	public float maxSpeed = 20f;
	public float rotationSpeed = 360f; // degrees per second while turning round
	public float tiltAmount = 20f; // degrees of tilt at full horizontal speed
	public int lives = 3;
	public bool shouldRespawn = true;
	public float respawnDelay = 2f;
	public GameObject spawnParticlesPrefab;

	[HideInInspector]
	public EntityStats entityStats;
	[HideInInspector]
	public HelicopterBody helicopterBody;
	[HideInInspector]
	[SyncVar]
	public bool isDead;

	// Pushes from outside (wind, impacts); subclasses add them to their velocity and let them decay.
	[HideInInspector]
	public Vector3 externalVelocity;
	[HideInInspector]
	public Vector3 suddenImpactVelocity;

	// The entity held by the tractor beam, if any.
	[HideInInspector]
	public GameObject carriedEntity;

	// The loadout's first rocket and bomb slots, kept on the server.
	[HideInInspector]
	public RocketInfo rocketInfo;
	[HideInInspector]
	public BombInfo bombInfo;
	private float nextRocketTime;
	private float nextBombTime;
	private Vector2 aimDirection;

	protected Rigidbody tRigidbody;

	protected float currentYRotation;
	[SyncVar]
	protected float targetYRotation;
	protected float xRotation;
	protected float xRotationNetworkIntermediate;
	[SyncVar]
	protected float TargetXRotation;

	private bool isPlayer;

	protected virtual void Awake() {
		this.CacheComponents();
		if (this.helicopterBody != null) {
			this.currentYRotation = this.targetYRotation = this.helicopterBody.facingRightAngle;
		}
	}

	void CacheComponents() {
		if (this.entityStats == null) {
			this.entityStats = this.GetComponent<EntityStats>();
		}
		if (this.tRigidbody == null) {
			this.tRigidbody = this.GetComponent<Rigidbody>();
		}
		if (this.helicopterBody == null) {
			this.helicopterBody = this.GetComponentInChildren<HelicopterBody>();
		}
	}

	void Start() {
		// A player's lives are set per level; other helicopters keep their own.
		if (this.isServer && this.isPlayer && GamePlayManagement.GetInstance() != null) {
			this.lives = GamePlayManagement.GetInstance().startingPlayerLives;
		}
	}

	public override void OnStartLocalPlayer() {
		this.isPlayer = true;
		SceneManagement sceneManagement = SceneManagement.GetInstance();
		sceneManagement.localPlayer = this;
		SimpleFollow simpleFollow = sceneManagement.GetMainCameraSimpleFollow();
		if (simpleFollow != null) {
			simpleFollow.FollowObject(this.gameObject);
		}
	}

	/// <summary>
	/// Sets up a helicopter spawned by code. The cave boss passes isPlayer false, -1 for the
	/// player id, ship and hat, and null for the team, which is then looked up by its id.
	/// </summary>
	public void init(bool isPlayer, long playerId, int teamID, Team team, int shipID, int hatID, int startingYRotation) {
		this.CacheComponents();
		this.isPlayer = isPlayer;
		this.entityStats.team = teamID;

		if (team == null) {
			team = SceneManagement.GetInstance().GetTeamByTeamID(teamID);
		}
		if (isPlayer && team != null) {
			team.playerIdToPlayers[playerId] = this;
		}

		if (shipID >= 0) {
			ShipInfo shipInfo = GameManagement.GetInstance().GetShipInfo(shipID);
			if (this.helicopterBody == null) {
				this.helicopterBody = Instantiate(shipInfo.bodyPrefab, this.transform);
			}
			this.entityStats.maxHP = shipInfo.maxHP;
			this.entityStats.hp = shipInfo.maxHP;
			this.entityStats.shakeReduction = shipInfo.shakeReduction;
			this.entityStats.maxBlasterEnergy = shipInfo.maxBlasterEnergy;
			this.entityStats.blasterEnergy = shipInfo.maxBlasterEnergy;
		}
		HatInfo hatInfo = hatID >= 0 ? GameManagement.GetInstance().GetHatInfo(hatID) : null;
		if (hatInfo != null) {
			this.PutOnHat(hatInfo);
		}

		this.currentYRotation = this.targetYRotation = startingYRotation;
	}

	void Update() {
		if (this.isServer && this.isDead) {
			this.WaitForABaseLife();
		}

		if (this.isLocalPlayer && !this.isDead && !SceneManagement.GetInstance().controlsSuspended) {
			this.Move(new Vector2(ControlFreak2.CF2Input.GetAxis("Horizontal"), ControlFreak2.CF2Input.GetAxis("Vertical")));
			if (ControlFreak2.CF2Input.GetButtonDown("Turn")) {
				this.CmdSetTargetYRotation(this.IsFacingLeft() ? this.helicopterBody.facingRightAngle : this.helicopterBody.facingLeftAngle);
			}
			this.Aim(new Vector2(ControlFreak2.CF2Input.GetAxis("Horizontal2"), ControlFreak2.CF2Input.GetAxis("Vertical2")));
			if (ControlFreak2.CF2Input.GetButtonDown("RocketButton")) {
				this.CmdFireRocket();
			}
			if (ControlFreak2.CF2Input.GetButtonDown("BombButton")) {
				this.CmdDropBomb();
			}
			if (ControlFreak2.CF2Input.GetButtonDown("ReleaseButton")) {
				this.CmdReleaseTractorBeam();
			}
		}

		this.UpdateBodyRotation();
		this.UpdateTractorBeam();
	}

	/// <summary>
	/// Yaw turns towards the target at rotationSpeed; the local player tilts at once, other
	/// copies ease towards the networked tilt at 60 degrees per second.
	/// </summary>
	void UpdateBodyRotation() {
		if (this.helicopterBody == null) {
			return;
		}
		this.currentYRotation = Mathf.MoveTowards(this.currentYRotation, this.targetYRotation, this.rotationSpeed * Time.deltaTime);

		float tilt = this.xRotation;
		if (!this.isLocalPlayer) {
			this.xRotationNetworkIntermediate = Mathf.MoveTowards(this.xRotationNetworkIntermediate, this.TargetXRotation, Time.deltaTime * 60f);
			tilt = this.xRotationNetworkIntermediate;
		}

		this.helicopterBody.transform.rotation = Quaternion.identity;
		this.helicopterBody.transform.Rotate(Vector3.up * this.currentYRotation);
		this.helicopterBody.transform.Rotate(this.helicopterBody.transform.forward * tilt);
	}

	bool IsFacingLeft() {
		return this.targetYRotation == this.helicopterBody.facingLeftAngle;
	}

	/// <summary>
	/// Input is a stick direction (length up to 1); its speed is input times maxSpeed, plus any
	/// push from outside. A turn input below zero faces left, above zero faces right.
	/// </summary>
	public void Move(Vector2 input, float turn = 0f) {
		if (input.sqrMagnitude > 1f) {
			input = input.normalized;
		}
		Vector3 velocity = new Vector3(input.x, input.y, 0f) * this.maxSpeed + this.externalVelocity + this.suddenImpactVelocity;
		this.externalVelocity *= 0.3f;
		this.suddenImpactVelocity *= 0.3f;
		this.tRigidbody.velocity = velocity;

		this.xRotation = Mathf.Clamp(velocity.x / this.maxSpeed, -1f, 1f) * this.tiltAmount;
		this.CmdSetTargetXRotation(this.xRotation);

		if (turn < 0f) {
			this.CmdSetTargetYRotation(this.helicopterBody.facingLeftAngle);
		} else if (turn > 0f) {
			this.CmdSetTargetYRotation(this.helicopterBody.facingRightAngle);
		}
	}

	/// <summary>
	/// Faces left or right, whichever side the target is on.
	/// </summary>
	public void TurnToFace(Transform target) {
		this.CmdSetTargetYRotation(target.position.x < this.transform.position.x ? this.helicopterBody.facingLeftAngle : this.helicopterBody.facingRightAngle);
	}

	/////////////////
	///////////////// WEAPONS
	/////////////////

	/// <summary>
	/// The aim stick shoots the blaster in its direction while held; a blaster that shoots on
	/// release shows its sighting laser while held and shoots where it last pointed when let go.
	/// </summary>
	void Aim(Vector2 aim) {
		ShootingController shootingController = this.GetComponent<ShootingController>();
		if (shootingController == null) {
			return;
		}
		BlasterInfo blasterInfo = shootingController.GetCurrentBlasterInfo();
		bool shootsOnRelease = blasterInfo != null && blasterInfo.shootsOnRelease;
		if (aim.sqrMagnitude > 0f) {
			this.aimDirection = aim.normalized;
			if (shootsOnRelease) {
				shootingController.ShowLaser(this.aimDirection);
			} else {
				shootingController.Shoot(this.aimDirection);
			}
		} else if (this.aimDirection.sqrMagnitude > 0f) {
			if (shootsOnRelease) {
				shootingController.Shoot(this.aimDirection);
				shootingController.HideLaser();
			}
			this.aimDirection = Vector2.zero;
		}
	}

	Vector3 LaunchPosition() {
		Vector3 position = this.transform.position;
		position.z = 0;
		return position;
	}

	/// <summary>
	/// The loadout's rocket, fired the way the helicopter faces, once per reloadTime, for its
	/// energy.
	/// </summary>
	[Command]
	void CmdFireRocket() {
		if (this.rocketInfo == null || Time.time < this.nextRocketTime || !this.entityStats.HasEnoughBlasterEnergy(this.rocketInfo.rocketEnergyUsage)) {
			return;
		}
		this.entityStats.ServerAdjustBlasterEnergy(-this.rocketInfo.rocketEnergyUsage);
		this.nextRocketTime = Time.time + this.rocketInfo.reloadTime;
		Vector3 direction = this.IsFacingLeft() ? Vector3.left : Vector3.right;
		GameObject rocketObject = Instantiate(this.rocketInfo.prefab, this.LaunchPosition(), Quaternion.LookRotation(direction));
		Rocket rocket = rocketObject.GetComponent<Rocket>();
		rocket.speed = this.rocketInfo.speed;
		rocket.timeToLive = this.rocketInfo.timeToLive;
		rocket.damage = this.rocketInfo.damage;
		rocket.impact = this.rocketInfo.impact;
		rocket.explosionRadius = this.rocketInfo.radius;
		rocket.causesDazeTime = this.rocketInfo.causesDazeTime;
		rocket.blowUpOnCollision = this.rocketInfo.blowUpOnCollision;
		EntityStats rocketStats = rocketObject.GetComponent<EntityStats>();
		if (rocketStats != null) {
			rocketStats.maxHP = this.rocketInfo.hp;
			rocketStats.hp = this.rocketInfo.hp;
		}
		rocket.init(this.gameObject, direction, this.entityStats.team);
		if (!this.rocketInfo.collidesWithCreator) {
			rocket.ignoreCollisionWith(this.gameObject, true);
		}
		else if (this.rocketInfo.collidesWithCreatorOnlyAfterTime > 0) {
			rocket.ignoreCollisionWithFor(this.gameObject, this.rocketInfo.collidesWithCreatorOnlyAfterTime);
		}
		NetworkServer.Spawn(rocketObject);
	}

	/// <summary>
	/// The loadout's bomb, dropped with the helicopter's velocity, once per reloadTime, for its
	/// energy.
	/// </summary>
	[Command]
	void CmdDropBomb() {
		if (this.bombInfo == null || Time.time < this.nextBombTime || !this.entityStats.HasEnoughBlasterEnergy(this.bombInfo.bombEnergyUsage)) {
			return;
		}
		this.entityStats.ServerAdjustBlasterEnergy(-this.bombInfo.bombEnergyUsage);
		this.nextBombTime = Time.time + this.bombInfo.reloadTime;
		GameObject bombObject = Instantiate(this.bombInfo.prefab, this.LaunchPosition(), this.bombInfo.prefab.transform.rotation);
		Bomb bomb = bombObject.GetComponent<Bomb>();
		bomb.maximumDamage = this.bombInfo.damage;
		bomb.impact = this.bombInfo.impact;
		bomb.explosionRadius = this.bombInfo.radius;
		bomb.init(this.gameObject, this.tRigidbody.velocity, this.entityStats.team, this.bombInfo.bombBodyType);
		bomb.ignoreCollisionWith(this.gameObject);
		NetworkServer.Spawn(bombObject);
	}

	[Command]
	public void CmdSetTargetXRotation(float targetXRotation) {
		this.TargetXRotation = targetXRotation;
	}

	[Command]
	public void CmdSetTargetYRotation(float targetYRotation) {
		this.targetYRotation = targetYRotation;
	}

	[Command]
	public void CmdBrake() {
		this.externalVelocity = Vector3.zero;
		this.suddenImpactVelocity = Vector3.zero;
		this.tRigidbody.velocity = Vector3.zero;
	}

	[Command]
	public void CmdShowSpawnParticles() {
		this.RpcShowSpawnParticles();
	}

	[ClientRpc]
	void RpcShowSpawnParticles() {
		if (this.spawnParticlesPrefab == null) {
			Debug.Log("WARNING: " + this.name + " has no spawn particles");
			return;
		}
		Instantiate(this.spawnParticlesPrefab, this.transform.position, Quaternion.identity);
	}

	/// <summary>
	/// Replaces any hat and cigar on the body; a hat without a prefab leaves it bare, and the
	/// cigar comes only with a hat that names one.
	/// </summary>
	public void PutOnHat(HatInfo hatInfo) {
		for (int i = this.helicopterBody.hatTransform.childCount - 1; i >= 0; i--) {
			Destroy(this.helicopterBody.hatTransform.GetChild(i).gameObject);
		}
		for (int i = this.helicopterBody.cigarTransform.childCount - 1; i >= 0; i--) {
			Destroy(this.helicopterBody.cigarTransform.GetChild(i).gameObject);
		}

		if (hatInfo.prefab == null) {
			return;
		}
		Instantiate(hatInfo.prefab, this.helicopterBody.hatTransform);
		CigarInfo cigarInfo = GameManagement.GetInstance().GetCigarInfo(hatInfo.cigarID);
		if (cigarInfo != null) {
			Instantiate(cigarInfo.prefab, this.helicopterBody.cigarTransform);
		}
	}

	/////////////////
	///////////////// TRACTOR BEAM
	/////////////////

	public bool IsTractorBeamEngaged() {
		return this.carriedEntity != null;
	}

	public bool IsCarryingEntity() {
		return this.carriedEntity != null;
	}

	/// <summary>
	/// On the server, a grabbable that met the grabber's trigger since the last frame is taken hold
	/// of when nothing is held; what is held hangs at the grabber.
	/// </summary>
	void UpdateTractorBeam() {
		GameObject grabber = this.helicopterBody != null ? this.helicopterBody.tractorBeamGrabber : null;
		if (!this.isServer || grabber == null) {
			return;
		}
		ColliderDetection grabberDetection = grabber.GetComponent<ColliderDetection>();
		if (grabberDetection != null) {
			foreach (Collider other in grabberDetection.GetVisibleColliders()) {
				if (this.carriedEntity == null && other.GetComponent<TractorBeamGrabbable>() != null) {
					this.PickUpWithTractorBeam(other.gameObject);
				}
			}
			grabberDetection.ClearColliders();
		}
		if (this.carriedEntity != null) {
			this.carriedEntity.transform.position = grabber.transform.position;
		}
	}

	/// <summary>
	/// The beam takes hold of an entity and is drawn to it; the entity is told through OnPickedUp
	/// (TractorBeamGrabbable marks itself as beamed, the wallet is collected), GotPickedUp (the
	/// engineer) and EngagedByTractorBeam (the fat unicorn).
	/// </summary>
	public void PickUpWithTractorBeam(GameObject entity) {
		this.carriedEntity = entity;
		entity.SendMessage("OnPickedUp", SendMessageOptions.DontRequireReceiver);
		entity.SendMessage("GotPickedUp", SendMessageOptions.DontRequireReceiver);
		entity.SendMessage("EngagedByTractorBeam", this.gameObject, SendMessageOptions.DontRequireReceiver);
		BeamRenderer beamRenderer = this.GetComponentInChildren<BeamRenderer>(true);
		if (beamRenderer != null) {
			beamRenderer.TurnOn(this.helicopterBody.tractorBeamGrabber.transform, entity.transform);
		}
	}

	[Command]
	void CmdReleaseTractorBeam() {
		this.ReleaseTractorBeam();
	}

	/// <summary>
	/// Drops what the beam holds and turns the beam off; the entity is told through OnGotReleased
	/// (CanBePickedUp).
	/// </summary>
	public void ReleaseTractorBeam() {
		BeamRenderer beamRenderer = this.GetComponentInChildren<BeamRenderer>(true);
		if (beamRenderer != null) {
			beamRenderer.TurnOff();
		}
		if (this.carriedEntity == null) {
			return;
		}
		GameObject released = this.carriedEntity;
		this.carriedEntity = null;
		released.SendMessage("OnGotReleased", SendMessageOptions.DontRequireReceiver);
	}

	/////////////////
	///////////////// LIVES
	/////////////////

	/// <summary>
	/// Sent by EntityStats on the server when hp reaches zero. A life is lost; with lives left the
	/// helicopter respawns, otherwise the level is told. In a team with a base the base's lives
	/// are used, and a dead helicopter waits for the base to buy one.
	/// </summary>
	protected virtual void OnHealthExhausted() {
		if (this.isDead) {
			return;
		}
		Debug.Log(this.name + " lost a life");
		this.isDead = true;
		this.ReleaseTractorBeam();
		this.tRigidbody.velocity = Vector3.zero;
		this.RpcSetBodyShown(false);

		BaseControl baseControl = this.GetBaseControl();
		if (baseControl != null) {
			if (baseControl.lives == 0 || !this.shouldRespawn) {
				GamePlayManagement.GetInstance().OnPlayerLostAllLives(this);
			}
			return;
		}

		this.lives--;
		if (this.lives > 0 && this.shouldRespawn) {
			this.StartCoroutine(this._RespawnSoon());
		} else {
			GamePlayManagement.GetInstance().OnPlayerLostAllLives(this);
		}
	}

	BaseControl GetBaseControl() {
		Team team = SceneManagement.GetInstance().GetTeamByTeamID(this.entityStats.team);
		return team != null ? team.baseControl : null;
	}

	void WaitForABaseLife() {
		BaseControl baseControl = this.GetBaseControl();
		if (baseControl == null || !this.shouldRespawn || this.waitingToRespawn || baseControl.lives <= 0) {
			return;
		}
		baseControl.lives--;
		this.StartCoroutine(this._RespawnSoon());
	}

	private bool waitingToRespawn;

	IEnumerator _RespawnSoon() {
		this.waitingToRespawn = true;
		yield return new WaitForSeconds(this.respawnDelay);
		this.waitingToRespawn = false;
		this.Respawn();
	}

	/// <summary>
	/// Back at a random spawn of the team's current checkpoint (or where it died, if the team has
	/// none), with full stats.
	/// </summary>
	void Respawn() {
		Team team = SceneManagement.GetInstance().GetTeamByTeamID(this.entityStats.team);
		Spawn spawn = team != null ? team.GetARandomSpawn() : null;
		if (spawn != null) {
			this.transform.position = spawn.transform.position;
		}
		this.externalVelocity = Vector3.zero;
		this.suddenImpactVelocity = Vector3.zero;
		this.tRigidbody.velocity = Vector3.zero;
		this.entityStats.Reset();
		this.isDead = false;
		Debug.Log(this.name + " respawned, lives " + this.lives);
		this.RpcSetBodyShown(true);
		this.RpcShowSpawnParticles();
	}

	[ClientRpc]
	void RpcSetBodyShown(bool shown) {
		if (this.helicopterBody != null) {
			this.helicopterBody.gameObject.SetActive(shown);
		}
		MiniMapEntity miniMapEntity = this.GetComponent<MiniMapEntity>();
		if (miniMapEntity != null) {
			if (shown) {
				miniMapEntity.Reset();
			} else {
				miniMapEntity.Hide();
			}
		}
	}
}
