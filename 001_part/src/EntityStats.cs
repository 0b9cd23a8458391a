/*
 * Holds an entity's networked stats (health, team, ammo and energy, fire and daze timers), which
 * the server writes and SyncVars copy to clients. Each Cmd method forwards a client request to its
 * matching Server method, and the Server methods change the synced values. Damage and healing pass
 * through ServerApplyDamage or ServerAdjustHealth, which clamp hp at zero and send
 * OnHealthExhausted once. Update splits by role: clients draw fire particles and toggle the daze
 * object from the synced timers, while the server deals periodic fire damage. Remote copies show
 * hp through the OnHPChanged hook, which creates a health bar the first time it is needed.
 */
using UnityEngine;
using UnityEngine.Networking;

public class EntityStats : NetworkBehaviour
{
    /// <summary>
    /// Absolute Time.time deadline; 0 means not burning.
    /// </summary>
    [SyncVar] private float onFireUntil;
    private int fireDamage = 2;
    /// <summary>
    /// With 2 damage every 0.1 s, a burning entity loses up to 20 hp per second, limited by frame
    /// rate since the check runs in Update.
    /// </summary>
    private float fireDamagePeriod = 0.1f;

    public Vector3 fireOffset;
    private ParticleSystem fireParticles;
    private ParticleSystem.EmitParams _fireParticleEmitParams = new ParticleSystem.EmitParams();

    [HideInInspector] public bool inStopZone;

    [SyncVar] public int team;
    public bool invulnerable;
    public bool healableByStation;
    public int maxHP = 50;

    public float shakeReduction = 50;

    /// <summary>
    /// With a hook set, the synced value is passed to OnHPChanged, which must store it itself.
    /// </summary>
    [SyncVar(hook = "OnHPChanged")]
    public float hp = 50;

    public int fireBelowHP = 25;

    public float speed = 5f;
    public float bulletPeriod = .5f;
    public float bulletStrength = 10;
    public float bulletImpact = 10;

    [SyncVar]
    public int blasterEnergy = 1000;
    [SyncVar]
    public int maxBlasterEnergy = 1000;

    [SyncVar]
    public int numBombs = 3;
    [SyncVar]
    public int maxBombs = 3;
    [SyncVar]
    public int numRockets = 3;
    [SyncVar]
    public int maxRockets = 3;

    [SyncVar]
    public float bombReloadTime = 1;
    [SyncVar]
    public float rocketReloadTime = 1;

    public bool hasInfiniteBlasterEnergy = true;
    public int cost = 20;

    public bool canCatchOnFire = true;

    private HealthBar healthBar;
    public Transform healthBarTransform;
    public float healthBarScale = 1.0f;

    // Hook method for client side hp update
    void OnHPChanged(float hp)
    {
        if (!isClient) { return; }
        // The hook replaces the automatic assignment, so without this line hp would not change on
        // clients.
        this.hp = hp;
        // Only remote copies get a floating health bar here.
        if (!isLocalPlayer)
        {
            if (healthBar == null && healthBarTransform != null)
            {
                healthBar = HealthBarManagement.GetInstance().CreateHealthBar(healthBarTransform, this, healthBarScale);
            }
            if (healthBar != null)
            {
                // Fill is a fraction of max, e.g. hp 25 of maxHP 50 gives 0.5; hp is a float, so
                // no integer division.
                healthBar.UpdateFillAmount(hp / maxHP);
            }
        }
    }

    void Awake()
    {
        if (healthBarTransform == null)
        {
            // Used only when no transform was assigned in the inspector.
            healthBarTransform = transform.Find("Health Bar Tracker");
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // One scene-wide particle system, found by name and shared by every entity.
        fireParticles = GameObject.Find("Fire Particles") ? GameObject.Find("Fire Particles").GetComponent<ParticleSystem>() : null;
        if (fireParticles == null)
        {
            Debug.Log("WARNING: Fire Particles does not exist");
        }
    }

    /// <summary>
    /// A proxy lets another object, such as a child collider, resolve to its owner's stats;
    /// otherwise the stats on go itself are returned, which may be null.
    /// </summary>
    public static EntityStats Get(GameObject go)
    {
        EntityStatsProxy proxy = go.GetComponent<EntityStatsProxy>();
        if (proxy)
        {
            return proxy.entityStats;
        }
        return go.GetComponent<EntityStats>();
    }


    /// <summary>
    /// Hidden from other clients unless it runs on the server, since only server-side SyncVar
    /// changes are sent out.
    /// </summary>
    public void Reset()
    {
        hp = maxHP;
        blasterEnergy = maxBlasterEnergy;
        numBombs = maxBombs;
        numRockets = maxRockets;
        dazedUntil = 0;
        onFireUntil = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (isClient)
        {
            // Flames show while alive at or below fireBelowHP (1 to 25 by default) or while the
            // fire timer runs; fireBelowHP 0 turns off the low-health flames.
            if (((fireBelowHP > 0 && hp <= fireBelowHP && hp > 0) || Time.time < onFireUntil) && fireParticles != null)
            {
                // Random jitter of up to one unit per axis spreads the particles around the
                // entity.
                Vector3 offset = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                _fireParticleEmitParams.position = transform.position + fireOffset + offset;
                fireParticles.Emit(_fireParticleEmitParams, 1);
            }
            if (dazedObject != null)
            {
                // Switches only on transitions, so SetActive is not called every frame.
                if (!dazedObject.activeSelf && Time.time <= dazedUntil)
                {
                    Debug.Log(gameObject.name + " is dazed");
                    dazedObject.SetActive(true);
                }
                else if (dazedObject.activeSelf && Time.time > dazedUntil)
                {
                    Debug.Log(gameObject.name + " is done being dazed");
                    dazedObject.SetActive(false);
                }
            }
        }
        if (isServer)
        {
            // lastTimeFireDamaged starts at 0, so the first tick lands right away.
            if (Time.time < onFireUntil && Time.time > lastTimeFireDamaged + fireDamagePeriod)
            {
                lastTimeFireDamaged = Time.time;
                // A negative amount takes the damaging branch, so invulnerability and death checks
                // still apply.
                ServerAdjustHealth(-fireDamage);
            }
        }
    }

    // command: adjust blaster energy
    [Command]
    public void CmdAdjustBlasterEnergy(int amount)
    {
        ServerAdjustBlasterEnergy(amount);
    }

    [Server]
    public void ServerAdjustBlasterEnergy(int amount)
    {
        if (hasInfiniteBlasterEnergy)
        {
            return;
        }
        // E.g. 990 + 50 gives 1000 and 10 - 30 gives 0.
        blasterEnergy = Mathf.Clamp(blasterEnergy + amount, 0, maxBlasterEnergy);
    }

    public bool HasEnoughBlasterEnergy(int amount)
    {
        if (hasInfiniteBlasterEnergy)
        {
            return true;
        }
        // Only checks; energy is spent through ServerAdjustBlasterEnergy.
        return (amount <= blasterEnergy);
    }

    // command: set on fire
    [Command]
    public void CmdSetOnFire(float time)
    {
        ServerSetOnFire(time);
    }

    [Server]
    public void ServerSetOnFire(float time)
    {
        if (!canCatchOnFire)
        {
            return;
        }
        // Overwrites rather than extends, so a shorter new burn can cut an existing one short.
        onFireUntil = Time.time + time;
    }


    // command: apply damage

    [Command]
    public void CmdApplyDamage(GameObject shooter, Vector3 position, float damage)
    {
        ServerApplyDamage(shooter, position, damage);
    }

    [Server]
    public void ServerApplyDamage(GameObject shooter, Vector3 position, float damage)
    {
        if (invulnerable)
        {
            return;
        }
        if (hp <= 0)
        {
            // Already dead.  Can't take any more damage.
            return;
        }

        this.hp = this.hp - damage;
        // Sent before the death check, so clients feel the hit even when it is fatal.
        RpcApplyDamage(shooter, position, damage);

        if (shooter)
        {
            gameObject.SendMessage("OnReceivedDamage", shooter, SendMessageOptions.DontRequireReceiver);
        }

        if (this.hp <= 0)
        {
            // Clamping to 0 makes later calls return early, so OnHealthExhausted is sent once.
            this.hp = 0;
            gameObject.SendMessage("OnHealthExhausted", SendMessageOptions.DontRequireReceiver);
        }
    }

    
    // rpc: apply damage
    [ClientRpc]
    void RpcApplyDamage(GameObject shooter, Vector3 position, float damage)
    {
        if (isLocalPlayer)
        {
            // Damage is truncated to an int here.
            SceneManagement.GetInstance().LocalPlayerLostHP((int)damage);

            if (shooter != null)
            {
                Vector3 pos = shooter.transform.position - transform.position;
                // Skips a zero offset in x and y, where there is no direction to show.
                if (pos.x != 0 || pos.y != 0)
                {
                    UIPainController.GetInstance().ShowPainAtDirection(pos.normalized);
                }

            }
            // Shake strength is damage / shakeReduction, e.g. 10 / 50 = 0.2.
            SceneManagement.GetInstance().GetMainCameraShaker().ShakeOnce(damage / shakeReduction, 5f, 0.1f, 0.5f);
        }
    }

    [Command]
    public void CmdInstantKill()
    {
        ServerInstantKill();
    }

    [Server]
    public void ServerInstantKill()
    {
        // Clearing invulnerability makes isDead report true.
        invulnerable = false;
        hp = 0;
        if (gameObject != null)
        {
            gameObject.SendMessage("OnHealthExhausted", SendMessageOptions.DontRequireReceiver);
        }
    }

    [Command]
    public void CmdAdjustHealth(int amount)
    {
        ServerAdjustHealth(amount);
    }

    [Server]
    public void ServerAdjustHealth(int amount)
    {
        // An amount of 0 takes the damaging branch and leaves hp unchanged.
        if (amount > 0)  // healing
        {
            if (hp <= 0)
            {
                // can't heal things that have already been destroyed.
                return;
            }
            if (hp >= maxHP)
            {
                // can't heal beyond maxHp.  don't do any healing.
                return;
            }
            // E.g. hp 45 + 10 gives 55, clamped back to 50.
            hp = hp + amount;
            if (hp > maxHP)
            {
                hp = maxHP;
            }
        }
        else  // damaging
        {
            if (invulnerable)
            {
                return;
            }
            if (hp <= 0)
            {
                // Already dead.  Can't take any more damage.
                return;
            }
            hp = hp + amount;
            if (hp <= 0)
            {
                hp = 0;
                gameObject.SendMessage("OnHealthExhausted", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public bool isDead()
    {
        // Invulnerable entities never count as dead, even at 0 hp.
        if (invulnerable)
        {
            return false;
        }
        return hp <= 0;
    }

    public void setInvulnerable(bool enabled)
    {
        this.invulnerable = enabled;
    }

    // command: set dazed
    [Command]
    public void CmdSetDazedFor(float time)
    {
        ServerSetDazedFor(time);
    }

    [Server]
    public void ServerSetDazedFor(float time)
    {
        // Overwrites any current daze, as with fire.
        dazedUntil = Time.time + time;
    }

    /// <summary>
    /// Synced so that client Update can show or hide dazedObject.
    /// </summary>
    [SyncVar] private float dazedUntil;
    public GameObject dazedObject;

    public bool IsDazed()
    {
        return (Time.time < dazedUntil);
    }

    /// <summary>
    /// Used only on the server to pace fire damage.
    /// </summary>
    private float lastTimeFireDamaged;
}
