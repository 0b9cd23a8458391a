/*
 * Flies a networked craft from four flags: shield, down engine, left engine and right engine. On
 * the local player with authority, Update reads ControlFreak2 input each frame and sets those
 * flags through Shield, DownEngine, LeftEngine and RightEngine. The owning side (the local player
 * with authority, or the server when authority is not local) then builds the rigidbody velocity
 * from thrust bursts, gravity and decaying external and impact velocities. It caps the speed and
 * sends the resulting tilt through CmdSetTargetXRotation, while other instances ease toward
 * TargetXRotation. After the game-over check, every instance drives smoke, engine sounds and body
 * rotation from the flags, and collisions bounce the craft and deal damage depending on the
 * shield.
 */
using UnityEngine;
using UnityEngine.Networking;
using DarkTonic.MasterAudio;

public class DinkyPlatypusController : HelicopterController {

    /// <summary>
    /// Scales a unit direction into the burst velocity; both engines give (0,1,0) * 20 = 20 upward
    /// before gravity is added.
    /// </summary>
    public float thrustBurstForce = 20f;
    /// <summary>
    /// Window in seconds after lastThrustBurst in which side thrust overwrites velocity; Update
    /// refreshes lastThrustBurst on every frame a side engine flag is set, so holding an engine
    /// keeps thrust going.
    /// </summary>
    public float thrustBurstTime = 0.1f;
    /// <summary>
    /// Added as gravity * Time.deltaTime each frame, so -10 at a 0.02 second frame adds -0.2 to
    /// vertical velocity.
    /// </summary>
    public float gravity = -10f;
    public ParticleSystem smokeFrontRight;
    public ParticleSystem smokeFrontLeft;
    public ParticleSystem smokeBackRight;
    public ParticleSystem smokeBackLeft;
    /// <summary>
    /// Normalized in Awake; the left engine uses it with its x sign flipped.
    /// </summary>
    public Vector2 thrustDirection = Vector2.up;
    public GameObject hullCollisionParticlesPrefab;
    public GameObject shieldCollisionParticlesPrefab;
    private ParticleSystem.EmitParams _smokeParticleEmitParams = new ParticleSystem.EmitParams();
    public int maxRandomNumberOfSmoke = 3;
    public int smokeRotationAngle = 10;
    private float lastThrustBurst = 0;
    /// <summary>
    /// Multiplied by thrustBurstForce, so the defaults give a downward velocity of -20 * 20 = -400
    /// before the maxSpeed clamp.
    /// </summary>
    public float downSpeed = -20f;
    /// <summary>
    /// Per-frame Lerp factor; 0.1 closes a tenth of the remaining tilt gap each frame, so the
    /// settling speed depends on frame rate.
    /// </summary>
    public float xRotationConvergence = 0.1f;
    /// <summary>
    /// Bounce speed along the first contact normal; Update adds it to velocity and then shrinks it
    /// by 0.3 each frame.
    /// </summary>
    public float suddenImpactSpeed = 20f;

    /// <summary>
    /// Smoothed tilt that is actually applied to the body, as opposed to the raw finalXRotation
    /// target.
    /// </summary>
    private float currentXRotationLocal = 0f;

    private ParticleSystem smokeParticles;

    public GameObject shieldGO;

    // Use this for initialization
    void Awake () {
        base.Awake();
        // Normalizing keeps one-sided thrust at thrustBurstForce whatever length is set in the
        // inspector.
        thrustDirection.Normalize();
        
        // A missing object named "Smoke Particles" only logs a warning and leaves the field null.
        smokeParticles = GameObject.Find ("Smoke Particles") == null ? null : GameObject.Find ("Smoke Particles").GetComponent<ParticleSystem>();
        if (smokeParticles == null){
            Debug.Log("WARNING: Smoke Particles does not exist");
        }
        // The shield visual starts hidden; Update shows or hides it from shieldEnabled.
        shieldGO.SetActive(false);
    }

    public void Shield(bool enable){
        shieldEnabled = enable;
    }

    bool wasInDownMode = false;
    /// <summary>
    /// Edge trigger: a held input yields true only on the first call, then false until a call with
    /// false rearms it. Holding for three frames gives true, false, false.
    /// </summary>
    public void DownEngine(bool enable){
        if(enable){
            if(wasInDownMode){
                downEngineEnabled = false;
            } else {
                downEngineEnabled = true;
                wasInDownMode = true;
            }
        } else {
            wasInDownMode = false;
            downEngineEnabled = false;
        }
    }
    public void LeftEngine(bool enable){
        leftEngineEnabled = enable;
    }
    public void RightEngine(bool enable){
        rightEngineEnabled = enable;
    }

    /// <summary>
    /// Written by the input methods above and read by Update and OnCollisionEnter.
    /// </summary>
    private bool shieldEnabled = false;
    private bool downEngineEnabled = false;
    private bool leftEngineEnabled = false;
    private bool rightEngineEnabled = false;
    
	// Update is called once per frame
	void Update () {
        // On game over the craft is frozen, made invulnerable and shown shielded, and all later
        // logic, including stopping engine sounds, is skipped.
        if(GamePlayManagement.GetInstance().IsGameOver()){
            tRigidbody.velocity = Vector3.zero;
            entityStats.invulnerable = true;
            shieldGO.SetActive(true);
            return;
        }

        float finalXRotation;

		if (isLocalPlayer && localPlayerAuthority) {
            
            if (isDead) {
                tRigidbody.velocity = Vector3.zero;
                return;
            }

            // CHECK IF THE PLAYER WANTS TO EMIT PARTICLES FOR FASTER TRAVEL
            if (leftEngineEnabled || rightEngineEnabled) {
                lastThrustBurst = Time.time;
            }

            float horizontalKeyboard = ControlFreak2.CF2Input.GetAxis("Horizontal");
            float verticalKeyboard = ControlFreak2.CF2Input.GetAxis("Vertical");

            // An axis beyond ±0.5 counts as a pressed button, so sticks and keys feed the same
            // flags.
            bool leftEngineKeyboard = ControlFreak2.CF2Input.GetButton("JumpLeftButton") || horizontalKeyboard <= -0.5f;
            bool rightEngineKeyboard = ControlFreak2.CF2Input.GetButton("JumpRightButton") || horizontalKeyboard >= 0.5f;
            bool downEngineKeyboard = ControlFreak2.CF2Input.GetButton("DownButton") || verticalKeyboard <= -0.5f;
            bool upEngineKeyboard = ControlFreak2.CF2Input.GetButton("UpButton") || verticalKeyboard >= 0.5f;

            bool shieldKeyboard = ControlFreak2.CF2Input.GetButton("ShieldButton");

            Shield(shieldKeyboard);
            DownEngine(downEngineKeyboard);
            LeftEngine(leftEngineKeyboard);
            RightEngine(rightEngineKeyboard);
            // Up sets both engines, which the thrust code turns into a straight upward burst.
            if(upEngineKeyboard){
                LeftEngine(true);
                RightEngine(true);
            }
        }

        // Only the side that owns movement computes physics, so velocity is not applied twice.
        if((isLocalPlayer && localPlayerAuthority) || (isServer && !localPlayerAuthority)){
            // Powerup enabled things
            if(shieldEnabled){
                PlayShieldEnabledSound();
                shieldGO.SetActive(true);
                entityStats.invulnerable = true;
            } else {
                StopShieldEnabledSound();
                shieldGO.SetActive(false);
                entityStats.invulnerable = false;
            }

            Vector3 velocity = tRigidbody.velocity;
            Vector3 thrustBurstVelocity;

            // APPLY THRUST AND GRAVITY TO RIGIDBODY
            if ((lastThrustBurst + thrustBurstTime > Time.time && (leftEngineEnabled || rightEngineEnabled)) || downEngineEnabled) {
                if (downEngineEnabled) {
                    thrustBurstVelocity.x = 0f;
                    thrustBurstVelocity.y = downSpeed;
                    thrustBurstVelocity.z = 0f;
                    velocity = thrustBurstVelocity * thrustBurstForce;
                } else if(!shieldEnabled){
                    // Both engines give a straight upward burst that ignores thrustDirection; the
                    // final else covers the left engine alone.
                    if(leftEngineEnabled && rightEngineEnabled){
                        thrustBurstVelocity.x = 0;
                        thrustBurstVelocity.y = 1f;
                    } else if(rightEngineEnabled){
                        thrustBurstVelocity.x = thrustDirection.x;
                        thrustBurstVelocity.y = thrustDirection.y;
                    } else {
                        thrustBurstVelocity.x = -thrustDirection.x;
                        thrustBurstVelocity.y = thrustDirection.y;
                    }
                    thrustBurstVelocity.z = 0f;
                    velocity = thrustBurstVelocity * thrustBurstForce;
                }
            }
            // Gravity is added after thrust, so even burst frames lose a little height.
            velocity += Vector3.up * gravity * Time.deltaTime;

            velocity += this.externalVelocity;
            // Each impulse is added once and then decays geometrically: an external velocity of 10
            // contributes 10, then 3, then 0.9.
            this.externalVelocity *= 0.3f;
            
            velocity += this.suddenImpactVelocity;
            this.suddenImpactVelocity *= 0.3f;

            // Keeps the direction and caps the length: (0,-400,0) with maxSpeed 30 becomes
            // (0,-30,0). A zero vector stays zero.
            velocity = velocity.normalized * Mathf.Clamp(velocity.magnitude, 0f, maxSpeed);
            tRigidbody.velocity = velocity;

            // CALCULATE X ROTATION BASED ON HORIZONTAL SPEED FOR HELI GENERATOR
            xRotation = Mathf.Clamp(velocity.x/maxSpeed, -1f, 1f) * tiltAmount;
            
            // The xRotation computed above is horizontal speed as a fraction of maxSpeed, capped
            // to ±1 and scaled by tiltAmount; velocity.x = maxSpeed / 2 gives half of tiltAmount.
            finalXRotation = xRotation;
            CmdSetTargetXRotation(xRotation);
        }else{
            // Remote instances move at 60 degrees per second toward the networked target tilt.
            xRotationNetworkIntermediate = Mathf.MoveTowards(xRotationNetworkIntermediate, TargetXRotation, Time.deltaTime * 60f);
            finalXRotation = xRotationNetworkIntermediate;
        }

		

		
		// The shield suppresses all engine smoke and sound.
		if((leftEngineEnabled || rightEngineEnabled) && !shieldEnabled){
            if(leftEngineEnabled && rightEngineEnabled){
                smokeBackRight.Play();
                smokeBackLeft.Play();
                smokeFrontRight.Play();
                smokeFrontLeft.Play();
                PlayBackEngineSound();
                PlayFrontEngineSound();
            } else if(rightEngineEnabled && (int) currentYRotation % 360 < 180){
                smokeBackRight.Play();
                smokeBackLeft.Play();
                smokeFrontRight.Stop();
                smokeFrontLeft.Stop();
                PlayBackEngineSound();
                StopFrontEngineSound();
            } else {
                smokeFrontRight.Play();
                smokeFrontLeft.Play();
                smokeBackRight.Stop();
                smokeBackLeft.Stop();
                StopBackEngineSound();
                PlayFrontEngineSound();
            }
		} else {
            smokeBackRight.Stop();
            smokeBackLeft.Stop();
            smokeFrontRight.Stop();
            smokeFrontLeft.Stop();
            StopBackEngineSound();
            StopFrontEngineSound();
        }

		// ROTATE BODY ACCORDING TO RIGHT STICK INPUT
		if(currentYRotation != targetYRotation){
			currentYRotation += rotationSpeed * Time.deltaTime;

			if(targetYRotation == helicopterBody.facingLeftAngle){
				if(currentYRotation > helicopterBody.facingLeftAngle) 
					currentYRotation = targetYRotation;
			} else {

				if(currentYRotation > 360) 
					currentYRotation -= 360;

				if(currentYRotation > helicopterBody.facingRightAngle &&  currentYRotation < helicopterBody.facingLeftAngle){
					currentYRotation = targetYRotation;
				}
			}
		}
        
        currentXRotationLocal = Mathf.Lerp(currentXRotationLocal, finalXRotation, xRotationConvergence);

        if (helicopterBody != null) {
            // The rotation is reset before yaw and then tilt are applied, so rotations do not
            // accumulate across frames.
            helicopterBody.transform.rotation = Quaternion.identity;
            helicopterBody.transform.Rotate(Vector3.up * currentYRotation);
            helicopterBody.transform.Rotate(helicopterBody.transform.forward * currentXRotationLocal);
        }
    }

    void OnCollisionEnter(Collision other) {
        // Only the first contact point is used for the bounce direction, the effects and the
        // damage position.
        Vector3 normal = other.contacts [0].normal;
        Vector3 point = other.contacts [0].point;

        // Replaces any pending impact velocity rather than adding to it.
        suddenImpactVelocity = normal * suddenImpactSpeed;

        EntityStats otherEntityStats = other.gameObject.GetComponent<EntityStats>();
        // Shielded: the craft takes no damage and deals 100 to another team. Unshielded: it takes
        // 5 and deals 10.
        if (shieldEnabled) {
            GameObject.Instantiate(shieldCollisionParticlesPrefab, point, Quaternion.identity);

            // Damage to others is only sent from the local player's instance.
            if (this.isLocalPlayer && otherEntityStats != null && otherEntityStats.team != entityStats.team) {
                otherEntityStats.CmdApplyDamage(gameObject, point, 100f);
            }
            MasterAudio.PlaySound3DAtTransformAndForget("Less Common - Character - Dinky Platypus", transform, 1f, null, 0f, "Shield Bounce");
        } else {
            GameObject.Instantiate(hullCollisionParticlesPrefab, point, Quaternion.identity);
            // Self-damage is not limited to the local player's instance.
            entityStats.CmdApplyDamage(null, point, 5f);

            if (this.isLocalPlayer && otherEntityStats != null && otherEntityStats.team != entityStats.team) {
                otherEntityStats.CmdApplyDamage(gameObject, point, 10f);
            }

            MasterAudio.PlaySound3DAtTransformAndForget("Less Common - Character - Dinky Platypus", transform, 1f, null, 0f, "Raw Bounce");
        }        
    }

    void OnHealthExhausted(){
        // The base class handles the health loss, and the RPC hides the shield on clients.
        base.OnHealthExhausted();
        RpcOnHealthExchausted();
    }

    [ClientRpc]
    void RpcOnHealthExchausted() {
        shieldGO.SetActive(false);
    }

    /// <summary>
    /// A non-null result means that engine's loop is playing; null means it is stopped. This makes
    /// Play and Stop idempotent, so "Engine Start" plays once per activation.
    /// </summary>
    PlaySoundResult backEngineSoundResult;
    PlaySoundResult frontEngineSoundResult;
    void PlayBackEngineSound() {
        if (backEngineSoundResult != null) return;

        MasterAudio.PlaySound3DAtTransformAndForget("Less Common - Character - Dinky Platypus", smokeBackLeft.transform, 1f, null, 0f, "Engine Start");
        backEngineSoundResult = MasterAudio.PlaySound3DAtTransform("Less Common - Character - Dinky Platypus", smokeBackLeft.transform, 1f, null, 0f, "Engine Loop", false, false);
    }
    void PlayFrontEngineSound() {
        if (frontEngineSoundResult != null) return;

        MasterAudio.PlaySound3DAtTransformAndForget("Less Common - Character - Dinky Platypus", smokeFrontLeft.transform, 1f, null, 0f, "Engine Start");
        frontEngineSoundResult = MasterAudio.PlaySound3DAtTransform("Less Common - Character - Dinky Platypus", smokeFrontLeft.transform, 1f, null, 0f, "Engine Loop", false, false);
    }
    void StopBackEngineSound() {
        if (backEngineSoundResult == null) return;

        // Stops the looping variation and clears the handle so the next Play call starts the sound
        // again.
        backEngineSoundResult.ActingVariation.Stop(resume: false);
        backEngineSoundResult = null;
    }
    void StopFrontEngineSound() {
        if (frontEngineSoundResult == null) return;

        frontEngineSoundResult.ActingVariation.Stop(resume: false);
        frontEngineSoundResult = null;
    }

    /// <summary>
    /// Only gates the one-shot "Shield Enabled" sound; stopping just rearms it for the next time
    /// the shield is turned on.
    /// </summary>
    bool playingShieldSound = false;
    void PlayShieldEnabledSound() {
        if (playingShieldSound) return;

        playingShieldSound = true;
        MasterAudio.PlaySound3DAtTransformAndForget("Less Common - Character - Dinky Platypus", transform, 1f, null, 0f, "Shield Enabled");
    }
    void StopShieldEnabledSound() {
        playingShieldSound = false;
    }
}
