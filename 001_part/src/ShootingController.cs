/*
 * Runs a networked shooter's blaster. It keeps the chosen BlasterInfo in step across peers, allows
 * a shot only with enough energy and after the fire-rate gap, spawns pooled projectiles with a
 * muzzle flash and sound, and draws an aiming laser. In multiplayer a local shot goes to the
 * server through CmdShoot, which takes the energy; RpcShoot then replays the shot on the other
 * clients, aimed at the hit object's position plus an offset. In single-player the energy is taken
 * at once. OnTargetHit applies a hit on the peer that has authority over the target, relaying
 * through a Command or ClientRpc when needed, then applies damage or healing, push impact and a
 * HitByProjectile message.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class ShootingController : NetworkBehaviour
{
    /// <summary>
    /// Only the blaster id is replicated. The hook turns it back into a BlasterInfo on remote
    /// copies, because the object itself is never synced.
    /// </summary>
    [SyncVar(hook = "OnCurrentBlasterInfoIDChanged")] private int currentBlasterInfoID;

    /// <summary>
    /// Null means no blaster is chosen. Shots then get no spread and cost 1 energy, and damage and
    /// impact come from entityStats.bulletStrength and bulletImpact.
    /// </summary>
    private BlasterInfo currentBlasterInfo;

    public Transform gunMuzzlePosition;
    public LineRenderer sightingLaser;
    public Transform gunParent;

    [Header("Vulcan")]
    public Transform vulcanProjectile;

    /// <summary>
    /// Seconds that must pass between shots, compared with Time.time. For example, 0.1 allows at
    /// most ten shots per second.
    /// </summary>
    public float timeBetweenFiring = 0.1f;
    /// <summary>
    /// Holds the Time.time of the last accepted shot, not an elapsed time.
    /// </summary>
    private float timeSinceLastFire;
    /// <summary>
    /// Reference aim vector, passed through gunParent.InverseTransformVector. Directions more than
    /// maxAngleAroundGunAngle degrees from it are refused by Shoot and hide the laser in ShowLaser.
    /// </summary>
    public Vector3 middleOfGunAngle = new Vector3(0, -1, 0.5f);
    public float maxAngleAroundGunAngle = 105;
    public float shootAngleRandomness = 0.1f;
    public float shootZOffsetRandomness = 1f;

    private EntityStats entityStats;
    /// <summary>
    /// Built in Awake. The raycast uses its complement, so player, Ignore Raycast, entity and
    /// helicopter colliders never end the laser or the hit hint.
    /// </summary>
    private int laserIgnoresLayers;

    public BlasterInfo GetCurrentBlasterInfo()
    {
        return currentBlasterInfo;
    }

    /// <summary>
    /// The field is set locally first, so the caller sees the new blaster at once. A client then
    /// asks the server through a Command, while the server writes the SyncVar directly.
    /// </summary>
    public void SetCurrentBlasterInfo(BlasterInfo blasterInfo)
    {
        currentBlasterInfo = blasterInfo;

        if (!isServer)
        {
            CmdSetCurrentBlasterInfo(blasterInfo.id);
            return;
        }
        
        ServerSetCurrentBlasterInfo(blasterInfo.id);
    }

    [Server]
    public void ServerSetCurrentBlasterInfo(int blasterInfoID)
    {
        currentBlasterInfoID = blasterInfoID;
    }

    [Command]
    public void CmdSetCurrentBlasterInfo(int blasterInfoID)
    {
        // A Command runs on the server, so the server resolves its own copy from the id before the
        // SyncVar write spreads the id to clients.
        currentBlasterInfo = GameManagement.GetInstance().GetBlasterInfo(blasterInfoID);
        ServerSetCurrentBlasterInfo(blasterInfoID);
    }

    void OnCurrentBlasterInfoIDChanged(int currentBlasterInfoID)
    {
        // The owner already set the field in SetCurrentBlasterInfo, and a pure server set it in
        // the Command, so only non-owning clients resolve it here.
        if (isLocalPlayer || !isClient) {
            return;
        }

        // When a hook is present the SyncVar is not assigned automatically, so the new id is
        // stored by hand.
        this.currentBlasterInfoID = currentBlasterInfoID;
        BlasterInfo blasterInfo = GameManagement.GetInstance().GetBlasterInfo(currentBlasterInfoID);
        currentBlasterInfo = blasterInfo;
    }

    public void Awake()
    {
        this.laserIgnoresLayers = LayerMask.GetMask("Player") | LayerMask.GetMask("Ignore Raycast") | LayerMask.GetMask("EntityCollider") | LayerMask.GetMask("HelicopterCollider");

        if (this.sightingLaser != null)
        {
            this.sightingLaser.gameObject.SetActive(false);
        }

        this.entityStats = this.GetComponent<EntityStats>();
    }

    public override void OnStartClient()
    {
        // The hook fires only on later changes, so the id present at spawn is applied here.
        OnCurrentBlasterInfoIDChanged(currentBlasterInfoID);
    }

    public void Shoot(Vector2 direction)
    {
        // Each axis gets its own random jitter before normalising. With spreadAmount 0.1, (1,0)
        // might become (0.95,0.08) and is then scaled back to unit length.
        if (currentBlasterInfo != null && currentBlasterInfo.spreadAmount >= 0)
        {
            direction.x += UnityEngine.Random.Range(-currentBlasterInfo.spreadAmount, currentBlasterInfo.spreadAmount);
            direction.y += UnityEngine.Random.Range(-currentBlasterInfo.spreadAmount, currentBlasterInfo.spreadAmount);
            direction.Normalize();
        }

        Vector3 direction3d = new Vector3(direction.x, direction.y, 0);
        Shoot(direction3d);
    }

    int EnergyRequiredToShoot()
    {
        int energyToShoot = 1;
        if (currentBlasterInfo != null) {
            energyToShoot = currentBlasterInfo.blasterEnergyUsage;
        }
        return energyToShoot;
    }

    public bool HasEnoughBlasterEnergy()
    {
        int energyToShoot = EnergyRequiredToShoot();
        if (!entityStats.HasEnoughBlasterEnergy(energyToShoot)) {
            return false;
        }
        return true;
    }

    public bool CanShoot()
    {
        int energyToShoot = EnergyRequiredToShoot();
        if (!entityStats.HasEnoughBlasterEnergy(energyToShoot)) {
            return false;
        }

        // Example: with the last shot at 2.00 and a gap of 0.1, shots are refused until Time.time
        // reaches 2.10.
        if (Time.time - this.timeSinceLastFire < this.timeBetweenFiring)
        {
            return false;
        }

        return true;
    }

    [Server]
    private void SubtractBlasterEnergy() {
        int energyToShoot = EnergyRequiredToShoot();
        entityStats.ServerAdjustBlasterEnergy(-energyToShoot);
    }

    /// <summary>
    /// Only the owner or the server may call this. The cooldown is restarted before the angle
    /// check, so an aim outside the allowed cone still uses up the fire slot without shooting.
    /// </summary>
    public void Shoot(Vector3 direction)
    {
        Assert.assert(isLocalPlayer || isServer, "Only owner should be calling shoot");
        if (!CanShoot())
        {
            return;
        }

        this._HideLaser(this.sightingLaser);

        if (Time.time - this.timeSinceLastFire > this.timeBetweenFiring)
        {
            this.timeSinceLastFire = Time.time;
            float angle = Vector3.Angle(this.gunParent.InverseTransformVector(this.middleOfGunAngle), direction);
            if (angle > this.maxAngleAroundGunAngle)
            {
                return;
            }

            Quaternion rotation = Quaternion.LookRotation(direction);
            Vector3 position = gunMuzzlePosition.position;
            // Setting z to 0 keeps projectiles on the z = 0 play plane.
            position.z = 0;

            bool success = _Shoot(position, rotation);
            if (success) {
                if (isLocalPlayer) {
                    SceneManagement.GetInstance().LocalPlayerShotBullet(currentBlasterInfo);
                }

                if (!MultiplayerManagement.GetInstance().IsSinglePlayerMode())
                {

                    Vector3 endPosition;
                    // Raycasts the whole line of fire so remote clients can be told what the shot
                    // hit.
                    RaycastHit hitPoint = this._FindLaserTarget(direction, float.PositiveInfinity, out endPosition);
                    GameObject goHit = null;
                    Vector3 localPositionHitHint = Vector3.zero;

                    // Only objects with a NetworkIdentity can be sent as GameObject parameters.
                    // Anything else is dropped to null, and RpcShoot then uses the raw rotation.
                    if (hitPoint.collider != null)
                    {
                        goHit = hitPoint.collider.gameObject;
                        var ni = goHit.GetComponent<NetworkIdentity>();
                        if (ni == null)
                        {
                            goHit = null;
                        }
                    }

                    if (goHit != null)
                    {
                        // Offset from the target's pivot to the hit point. Remote clients add it
                        // to their own copy of the target's position.
                        localPositionHitHint = endPosition - goHit.transform.position;
                    }

                    CmdShoot(position, rotation, goHit, localPositionHitHint);
                }
                else
                {
                    SubtractBlasterEnergy();
                }
            }
        }
    }

    [Command]
    void CmdShoot(Vector3 position, Quaternion rotation, GameObject goHit, Vector3 localPositionHitHint) {
        // Energy is taken once per shot, on the server, when the command arrives.
        SubtractBlasterEnergy();

        RpcShoot(position, rotation, goHit, localPositionHitHint);
    }

    [ClientRpc]
    void RpcShoot(Vector3 position, Quaternion rotation, GameObject goHit, Vector3 localPositionHitHint) {
        // The owner already spawned its projectile in Shoot, so replaying it here would fire
        // twice.
        if (isLocalPlayer) {
            return;
        }
        // Each remote client fires from its own muzzle and aims again at the hit point, so the
        // projectile heads for the same spot even if positions differ between peers.
        Vector3 muzzlePosition = gunMuzzlePosition.position;
        Quaternion targetRotation;
        if (goHit != null)
        {

            Vector3 target = goHit.transform.position + localPositionHitHint;
            var dir = target - muzzlePosition;
            targetRotation = Quaternion.LookRotation(dir);

        } else {
            targetRotation = rotation;
        }

        this._Shoot(muzzlePosition, targetRotation);
    }

    /// <summary>
    /// Returns false when the pool yields no transform. Shoot then skips the stats call, the energy
    /// cost and the network send.
    /// </summary>
    bool _Shoot(Vector3 position, Quaternion rotation) {
        Transform projectile = F3DPool.instance.Spawn(this.vulcanProjectile, position, rotation);
        if (projectile)
        {


            F3DProjectile f3dprojectile = projectile.gameObject.GetComponent<F3DProjectile>();

            // With no blaster the projectile uses the Normal body type. The origin references let
            // the projectile's hit be traced back to this shooter and its stats.
            f3dprojectile.SetBodyType(currentBlasterInfo ==null ? F3DProjectile.BodyType.Normal : currentBlasterInfo.projectileBodyType);
            f3dprojectile.originEntityStats = this.entityStats;
            f3dprojectile.originShootingController = this.GetComponent<ShootingController>();

            this._FlashGunMuzzle(rotation);
            MasterAudio.PlaySound3DAtVector3AndForget("Common - Shoot - Vulcan", position);
            return true;

            
        }
        return false;
    }

    void _FlashGunMuzzle(Quaternion rotation)
    {
        // The muzzle transform doubles as the flash object. It is shown turned to the shot
        // rotation at a random uniform scale between 0.5 and 1.
        Transform muzzleFlash = this.gunMuzzlePosition;
        muzzleFlash.gameObject.SetActive(true);
        muzzleFlash.rotation = rotation;
        float scale = UnityEngine.Random.Range(0.5f, 1f);
        muzzleFlash.localScale = new Vector3(scale, scale, scale);
        StartCoroutine(this._TurnOffGunMuzzle());
    }

    IEnumerator _TurnOffGunMuzzle()
    {
        // Keeps the flash visible until the end of the current frame.
        yield return new WaitForEndOfFrame();
        this.gunMuzzlePosition.gameObject.SetActive(false);
    }

    RaycastHit _FindLaserTarget(Vector3 direction, float maxDistance, out Vector3 endPosition)
    {
        RaycastHit hitInfo;
        // On a miss, hitInfo keeps its default value with a null collider, and the end point is
        // placed 100 units along the direction from the muzzle.
        if (Physics.Raycast(this.gunMuzzlePosition.position, direction, out hitInfo, maxDistance, ~this.laserIgnoresLayers))
        {
            endPosition = hitInfo.point;
        } else
        {
            endPosition = this.gunMuzzlePosition.position + direction * 100f;
        }
        return hitInfo;
    }


/// <summary>
/// Returns the distance from gunParent to where the laser ends. It returns 0 when the blaster has
/// showLaser off or the aim is outside the cone.
/// </summary>
public float ShowLaser(Vector2 direction)
    {
        if (currentBlasterInfo != null && !currentBlasterInfo.showLaser) {
            return 0;
        }

        Vector3 direction3d = new Vector3(direction.x, direction.y, 0);
        float angle = Vector3.Angle(this.gunParent.InverseTransformVector(this.middleOfGunAngle), direction3d);
        if (angle > this.maxAngleAroundGunAngle)
        {
            this.HideLaser();
            return 0;
        }

        Vector3 endPosition = this._DrawLaser(direction3d, float.PositiveInfinity);
        return (endPosition - gunParent.position).magnitude;
    }

    public void HideLaser()
    {
        if (currentBlasterInfo != null && !currentBlasterInfo.showLaser) {
            return;
        }

        this._HideLaser(this.sightingLaser);
    }

    void _HideLaser(LineRenderer laser)
    {
        if (laser == null)
        {
            return;
        }
        laser.gameObject.SetActive(false);
    }

    void _RenderLaser(Vector3 startPosition, Vector3 endPosition, LineRenderer laser)
    {
        if (laser == null)
        {
            return;
        }

        laser.SetPosition(0, gunMuzzlePosition.position);
        laser.SetPosition(1, endPosition);
        laser.gameObject.SetActive(true);
    }

    Vector3 _DrawLaser(Vector3 direction, float maxDistance)
    {
        Vector3 endPosition;
        RaycastHit raycastHit = this._FindLaserTarget(direction, float.PositiveInfinity, out endPosition);

        // ShowLaser passes PositiveInfinity, so the first test holds and the laser is always drawn
        // to the ray's end point.
        if (maxDistance == float.PositiveInfinity || (endPosition - this.gunMuzzlePosition.position).sqrMagnitude > maxDistance * maxDistance)
        {
            this._RenderLaser(this.gunMuzzlePosition.position, endPosition, this.sightingLaser);
        } else
        {
            this._HideLaser(this.sightingLaser);
        }
        return endPosition;
    }


    /// <summary>
    /// Only the x and y of the difference are used, and it goes through the Vector2 Shoot, so
    /// blaster spread still applies.
    /// </summary>
    public void ShootAt(Transform other)
    {
        Vector3 diff = other.position - this.gunMuzzlePosition.position;
        Vector2 direction = new Vector2(diff.x, diff.y);
        this.Shoot(direction.normalized);
    }

    /// <summary>
    /// Requires authority over this shooter. The hit is applied here when the target has no
    /// NetworkIdentity, when this peer has authority over it, or when this is the server and the
    /// target uses local player authority. Otherwise it is forwarded.
    /// </summary>
    public void OnTargetHit(EntityStats originEntityStats, GameObject otherGO, EntityStats otherEntityStats, bool forceHurtAnything, Vector3 hitPosition, Vector3 hitDirection, float hitImpulse)
    {
        Assert.assert(hasAuthority, "hasAuthority");


        var ni = otherGO.GetComponent<NetworkIdentity>();
        if (ni == null || ni.hasAuthority || (ni.localPlayerAuthority && isServer)) {
            this._OnTargetHit(originEntityStats, otherGO, otherEntityStats, forceHurtAnything, hitPosition, hitDirection, hitImpulse);
        }
        else
        {
            // GameObjects are sent over the network instead of EntityStats. The receiving side
            // looks the stats up again in the GameObject overload of _OnTargetHit.
            GameObject originGO = originEntityStats != null ? originEntityStats.gameObject : null;

            if (isServer)
            {
                ServerOnTargetHit(originGO, otherGO, forceHurtAnything, hitPosition, hitDirection, hitImpulse);

            }
            else
            {
                // Send to the server so it can relay to the other players. 
                CmdOnTargetHit(originGO, otherGO, forceHurtAnything, hitPosition, hitDirection, hitImpulse);
            }

        }
    }

    [Command]
    private void CmdOnTargetHit(GameObject originGO, GameObject otherGO, bool forceHurtAnything, Vector3 hitPosition, Vector3 hitDirection, float hitImpulse)
    {
        this.ServerOnTargetHit(originGO, otherGO, forceHurtAnything, hitPosition, hitDirection, hitImpulse);
    }

    [Server]
    private void ServerOnTargetHit(GameObject originGO, GameObject otherGO, bool forceHurtAnything, Vector3 hitPosition, Vector3 hitDirection, float hitImpulse)
    {
        // A GameObject argument arrives as null when the server cannot resolve it, for example
        // when the target is already gone.
        if (otherGO == null)
        {
            return;
        }

        var ni = otherGO.GetComponent<NetworkIdentity>();

        Assert.assert(ni != null, "ni != null");

        if (ni.hasAuthority || (ni.localPlayerAuthority && isServer))
        {
            this._OnTargetHit(originGO, otherGO, forceHurtAnything, hitPosition, hitDirection, hitImpulse);
        }
        else
        {
            Debug.LogError("CmdOnTargetHit SHOULD NOT BE HERE");

            // Send to the client with authority so it can call the server. 
            RpcOnTargetHit(originGO, otherGO, forceHurtAnything, hitPosition, hitDirection, hitImpulse);

        }
    }

    [ClientRpc]
    private void RpcOnTargetHit(GameObject originGO, GameObject otherGO,  bool forceHurtAnything, Vector3 hitPosition, Vector3 hitDirection, float hitImpulse)
    {
        var ni = otherGO.GetComponent<NetworkIdentity>();

        Assert.assert(ni != null, "ni != null");

        // Every client receives this, but only the peer that passes the authority test applies the
        // hit.
        if (ni.hasAuthority || (ni.localPlayerAuthority && isServer))
        {
            this._OnTargetHit(originGO, otherGO, forceHurtAnything, hitPosition, hitDirection, hitImpulse);
        } 
    }

    private void _OnTargetHit(GameObject originGO, GameObject otherGO, bool forceHurtAnything, Vector3 hitPosition, Vector3 hitDirection, float hitImpulse)
    {
        // Rebuilds EntityStats from GameObjects received over the network, and keeps nulls when
        // either side is missing.
        EntityStats originEntityStats = originGO != null ? EntityStats.Get(originGO) : null;
        EntityStats otherEntityStats = otherGO != null ? EntityStats.Get(otherGO) : null;
        this._OnTargetHit(originEntityStats, otherGO, otherEntityStats, forceHurtAnything, hitPosition, hitDirection, hitImpulse);
    }

 
    /// <summary>
    /// Damage comes from the blaster, else from the origin's bulletStrength. Positive damage hurts
    /// other teams, or anything when forceHurtAnything is set. Zero or negative damage heals the
    /// same team by its negation, so -5 gives AdjustHealth(5).
    /// </summary>
    private void _OnTargetHit(EntityStats originEntityStats, GameObject otherGO, EntityStats otherEntityStats, bool forceHurtAnything, Vector3 hitPosition, Vector3 hitDirection, float hitImpulse)
    {
        if (otherEntityStats != null && originEntityStats != null)
        {
            float damage = originEntityStats.bulletStrength;
            if (currentBlasterInfo != null)
            {
                damage = currentBlasterInfo.damage;
            }

            if (damage > 0)
            {
                if (otherEntityStats.team != originEntityStats.team || forceHurtAnything) {

                    // The server changes health directly, while a client asks the server through a
                    // Command.
                    if (isServer)
                    {
                        otherEntityStats.ServerApplyDamage(originEntityStats.gameObject, hitPosition, damage);
                    }
                    else
                    {
                        otherEntityStats.CmdApplyDamage(originEntityStats.gameObject, hitPosition, damage);
                    }

                    // Checks the local hp right after the damage call, for a single-player kill on
                    // team 2 by the local player using blaster id 4.
                    if (MultiplayerManagement.GetInstance().IsSinglePlayerMode() &&
                       otherEntityStats.hp == 0 && // enemy has died
                       otherEntityStats.team == 2 &&
                       isLocalPlayer && // local player killed them
                       currentBlasterInfo != null && // we have a gun that knows it's kind
                       currentBlasterInfo.id == 4) // its a sniper rifle
                    {
                        SceneManagement.GetInstance().LocalPlayerKilledEnemyWithSniperRifle();
                    }

                }
            }
            else if (otherEntityStats.team == originEntityStats.team || forceHurtAnything)
            {
                if (isServer)
                {
                    // The cast to int truncates, so -2.7 becomes 2.
                    otherEntityStats.ServerAdjustHealth((int)-damage);
                }
                else
                {
                    otherEntityStats.CmdAdjustHealth((int)-damage);
                }

            }
        }
        // Push impact is applied whether or not damage was dealt, including to objects without
        // EntityStats.
        PushableWithWeaponary pushableWithWeapon = null;
        if (otherEntityStats)
        {
            pushableWithWeapon = otherEntityStats.gameObject.GetComponent<PushableWithWeaponary>();
        } else
        {
            pushableWithWeapon = otherGO.GetComponent<PushableWithWeaponary>();
        }

        if (pushableWithWeapon)
        {
            // Impact comes from the blaster, else from the origin's bulletImpact, else 0.
            float pushImpact = originEntityStats != null ? originEntityStats.bulletImpact : 0f;
            if (currentBlasterInfo != null)
            {
                pushImpact = currentBlasterInfo.impact;
            }


            // As with damage, the server applies the impact directly and a client sends a Command.
            // The third argument is always 0.
            if (isServer)
            {
                pushableWithWeapon.ServerApplyImpact(hitPosition, hitDirection, 0, pushImpact);
            }
            else
            {
                pushableWithWeapon.CmdApplyImpact(hitPosition, hitDirection, 0, pushImpact);
            }
        }

        // Every hit object is sent this message. DontRequireReceiver avoids an error when nothing
        // on it handles HitByProjectile.
        otherGO.SendMessage("HitByProjectile", hitDirection, SendMessageOptions.DontRequireReceiver);
    }
}
