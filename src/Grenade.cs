/// <summary>
/// Runs a grenade's fuse and owner-safety timers on each simulation step and hands the blast itself
/// to the IGrenadeDetonation component on the same object. While hasBeenThrown is false it watches
/// the thrower; once the thrower is null or inactive, the grenade marks itself thrown, starts a
/// one-second delay before it can hurt its owner, and initialises its circle collider. Both
/// countdowns shrink by simDeltaTime times PlayerTimeScale, so a time stop freezes them.
/// GrenadeExplode reads DetonatesOnOwner when deciding whether the owner can set it off.
/// </summary>
[UnityEngine.RequireComponent(typeof(Item))]
public class Grenade : MonoUpdatable {
    [System.NonSerialized]
    public BoplBody body;
    private Item item;
    public bool timedExplosion;
    public BoplFixedMath.Fix detonationTime;
    public bool DetonatesOnOwner { get; set; }
    
    private IGrenadeDetonation detonation;

    [UnityEngine.HideInInspector]
    public ThrowItem2 thrower;
    
    public void Initialize(ThrowItem2 mu) {
        thrower = mu;
    }
    
    public bool hasBeenThrown = true;
    /// <summary>
    /// A negative value means the timer is idle, because the step counts down only while it is
    /// positive.
    /// </summary>
    private BoplFixedMath.Fix hurtOwnerDelay = -BoplFixedMath.Fix.One;
    [UnityEngine.HideInInspector]
    public BoplFixedMath.Fix selfDestructDelay = -BoplFixedMath.Fix.One;

    public override void Init() {
        if (timedExplosion) {
            // Only timed grenades arm the fuse; otherwise selfDestructDelay stays at -1 and never
            // fires.
            this.selfDestructDelay = detonationTime;
        }
    }

    private void Awake() {
        Updater.RegisterUpdatable(this);
        this.body = base.GetComponent<BoplBody>();
        this.item = base.GetComponent<Item>();
        this.detonation = base.GetComponent<IGrenadeDetonation>();
    }
    
    public override void UpdateSim(BoplFixedMath.Fix simDeltaTime) {
        if (this.hasBeenThrown == false) {
            if(this.thrower == null || thrower.gameObject.activeSelf == false) {
                this.hasBeenThrown = true;
                this.hurtOwnerDelay = BoplFixedMath.Fix.One;
                base.GetComponent<DPhysicsCircle>().ManualInit();
            }
        }

        if (this.hasBeenThrown == true && this.hurtOwnerDelay > 0) {
            // Example: with a delay of 1, a step of 1/60 and scale 1, owner hits are enabled after
            // about 60 steps; at scale 0 the timer never moves.
            this.hurtOwnerDelay -= simDeltaTime * GameTime.PlayerTimeScale;
            if ((float)this.hurtOwnerDelay <= 0f) {
                DetonatesOnOwner = true;
            }
        }
        if (this.selfDestructDelay > 0) {
            this.selfDestructDelay -= simDeltaTime * GameTime.PlayerTimeScale;
            if ((float)this.selfDestructDelay <= 0f) {
                Detonate();
            }
        }
    }

    /// <summary>
    /// This overwrites the timer directly, and a positive value counts down only once hasBeenThrown
    /// is true.
    /// </summary>
    public void DelayedEnableHurtOwner(BoplFixedMath.Fix secondsDelay) {
        this.hurtOwnerDelay = secondsDelay;
    }

    private void OnDrawGizmos() {
        if (this.DetonatesOnOwner == true) {
            DPhysicsCircle dPhysicsCircle = base.GetComponent<DPhysicsCircle>();
            if ((bool)dPhysicsCircle) {
                // In the editor, grenades that can hit their owner are outlined with a wire sphere
                // at five times the collider radius.
                UnityEngine.Gizmos.DrawWireSphere(base.transform.position, (float)dPhysicsCircle.radius * 5f);
            }
        }
    }
    
    public void Detonate() {
        // The detonation component is fetched once in Awake and is not null-checked here.
        detonation.Detonate();
    }
}
