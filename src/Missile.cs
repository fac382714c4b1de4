/*
 * Drives a thrust-propelled item. Each simulation tick adds forward force along its up axis until
 * forward speed reaches minimumForwardsSpeed, unless Stabilize keeps being called. After three
 * ticks without Stabilize it turns unstable: the flame grows once and thrust becomes a constant
 * instabilityAccel with denser smoke. A separately instantiated smoke system follows the missile
 * every frame and pauses while game time is stopped. Any collision outside the ignored layers, and
 * while not held, spawns an owned explosion and destroys the missile.
 */
using UnityEngine;
using BoplFixedMath;

public class Missile : MonoUpdatable, ICollisionCallback
{
    #region vars
    public Fix minimumForwardsSpeed = 5;
    public Fix accel = 3;
    public Fix instabilityAccel = 10;
    public float flameSizeIncrease = 1.4f;
    public float startEngineTime = 1f;

    public AnimationData animData;

    public ParticleSystem particleSmokePrefab;
    public Vector2 particleSmokeOffset;
    /// <summary>
    /// Created on its own rather than parented to the missile, so UpdateParticlePosition copies
    /// position, facing and scale each frame.
    /// </summary>
    ParticleSystem particleSmoke;

    BoplBody body;
    SpriteAnimator spriteAnimator;
    FixTransform fixTrans;

    bool isSteeringRight;
    IPhysicsCollider hitbox;

    Item item;

    public PlayAnimation flameAnimator;
    /// <summary>
    /// Ticks since the last Stabilize call; reaching 3 triggers the unstable mode.
    /// </summary>
    int instabilityTicks;
    bool instable;

    /// <summary>
    /// Real time of Init, used by Update to delay the engine loop sound by startEngineTime seconds.
    /// </summary>
    float spawnTime;
    public Explosion onHitExplosionPrefab;
    public string soundEffectOnCol;
    #endregion

    #region init
    public override void Init()
    {
        spawnTime = Time.time;
        AudioManager.Get().Play("startEngine");
    }

    void Awake()
    {
        Updater.RegisterUpdatable(this);
        hitbox = GetComponent<IPhysicsCollider>();
        hitbox.RegisterCollisionCallback(this);
        body = GetComponent<BoplBody>();
        item = GetComponent<Item>();
        fixTrans = GetComponent<FixTransform>();
        spriteAnimator = GetComponent<SpriteAnimator>();
        particleSmoke = Instantiate(particleSmokePrefab);
        UpdateParticlePosition();
    }

    void OnDestroy()
    {
        if (particleSmoke != null && this != null)
        {
            var mainEmission = particleSmoke.main;
            // With stopAction set to Destroy, Play followed by Stop ends emission and lets the
            // detached system remove itself after its particles finish.
            mainEmission.stopAction = ParticleSystemStopAction.Destroy;
            particleSmoke.Play();
            particleSmoke.Stop();
        }

        AudioManager.Get().Play("endEngine");
    }
    #endregion

    #region steering
    public void SteerAnimation(bool right)
    {
        // Only a change of direction restarts the animation, so repeated calls with the same side
        // leave the running animation alone.
        if (isSteeringRight != right)
        {
            isSteeringRight = right;

            if (right)
            {
                int passedFrames = spriteAnimator.getNumberOfPassedSprites() - 1;
                int animFrames = animData.GetAnimation("rocketR").Length;
                spriteAnimator.beginAnimation(animData.GetAnimation("rocketR"));
                // Mirrors progress into the new animation: with 8 frames and 3 sprites passed,
                // passedFrames is 2 and playback resumes at index 8 - 2 - 1 = 5.
                spriteAnimator.SkipToSpriteOfIndex((animFrames - passedFrames) - 1);
            } else
            {
                int passedFrames = spriteAnimator.getNumberOfPassedSprites() - 1;
                int animFrames = animData.GetAnimation("rocketL").Length;
                spriteAnimator.beginAnimation(animData.GetAnimation("rocketL"));
                spriteAnimator.SkipToSpriteOfIndex((animFrames - passedFrames) - 1);
            }
        }
    }

    public void Stabilize()
    {
        instabilityTicks = 0;
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        instabilityTicks++;
        // Without a Stabilize call for three ticks, unstable mode takes over; the instable flag is
        // only ever set, so the flame grows by flameSizeIncrease a single time.
        if (instabilityTicks >= 3)
        {
            if (!instable)
            {
                flameAnimator.transform.localScale *= flameSizeIncrease;
                flameAnimator.Init();
                instable = true;
            }
            if (!GameTime.IsTimeStopped() && !body.IsBeingHeld())
                body.AddForce(fixTrans.up * instabilityAccel, ForceMode2D.Force);

            var emmission = particleSmoke.emission;
            emmission.rateOverTime = 150;
        }
        else if (Vec2.Dot(fixTrans.up, body.velocity) < minimumForwardsSpeed && !GameTime.IsTimeStopped() && !body.IsBeingHeld())
        {
            body.AddForce(fixTrans.up * accel, ForceMode2D.Force);
        }

        // Smoke pauses while game time is stopped and resumes once it runs again.
        if (GameTime.IsTimeStopped() && particleSmoke != null)
        {
            if (!particleSmoke.isPaused)
            {
                particleSmoke.Pause();
            }
        }
        else
        {
            if (particleSmoke.isPaused)
            {
                particleSmoke.Play();
            }
        }
    }

    private void OnDisable()
    {
        if (particleSmoke != null && this != null)
            particleSmoke.Stop();
    }

    private void OnEnable()
    {
        // Playback resumes only when time is running; if the smoke was destroyed, a new system is
        // spawned and positioned.
        if (!GameTime.IsTimeStopped() && particleSmoke != null)
            particleSmoke?.Play();
        if(particleSmoke == null)
        {
            particleSmoke = Instantiate(particleSmokePrefab);
            UpdateParticlePosition();
        }
    }

    void UpdateParticlePosition()
    {
        if (particleSmoke == null)
            return;
        particleSmoke.transform.up = transform.up;
        particleSmoke.transform.localScale = Vector3.one * (float)fixTrans.Scale;
        // The offset is rotated by the missile's rotation and multiplied by its scale before being
        // added to its position.
        particleSmoke.gameObject.transform.position = transform.position + transform.rotation * particleSmokeOffset * (float)fixTrans.Scale;
    }

    public void OnCollide(CollisionInformation collision)
    {
        if (this == null) return;

        // Hits on RigidBodyAffector or Rope layers, and any hit while the missile is held, are
        // ignored and leave it alive.
        if (collision.layer == LayerMask.NameToLayer("RigidBodyAffector") || collision.layer == LayerMask.NameToLayer("Rope") || body.IsBeingHeld()) return;

        var hurt = FixTransform.InstantiateFixed(onHitExplosionPrefab, body.position);
        // The explosion's collider takes the missile's scale, and its damage is credited to the
        // item's owner.
        hurt.GetComponent<IPhysicsCollider>().Scale = fixTrans.Scale;
        hurt.PlayerOwnerId = item.OwnerId;

        // The sound plays only when soundEffectOnCol is neither null nor empty.
        if (soundEffectOnCol != null && soundEffectOnCol != "")
        {
            AudioManager.Get().Play(soundEffectOnCol);
        }

        Updater.DestroyFix(this.gameObject);
    }

    void Update()
    {
        // The engine loop starts startEngineTime seconds after Init and is not continued while
        // time is stopped.
        if(Time.time > startEngineTime + spawnTime && !GameTime.IsTimeStopped())
            AudioManager.Get().PlayOrContinueLoop("loopEngine");
        UpdateParticlePosition();
    }
    #endregion
}
