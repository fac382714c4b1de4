/*
 * Runs a floating mine's lifecycle as a small state machine: off until TimeBeforeArmed has passed,
 * then armed and scanning for a valid target, then chasing it, then a timed anticipation shake
 * before Detonate spawns an Explosion and destroys the mine. LateUpdateSim advances
 * timeSinceSpawned, applies the hover force and drives every state change, while Update only reads
 * that timer and the state to draw the light. OnCollide can push an armed or chasing mine straight
 * into anticipation. timeSinceAnticipation is shared by chasing and anticipation and is reset to
 * zero at each normal switch into anticipation.
 */
using System;
using BoplFixedMath;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Item))]
public class Mine : MonoUpdatable, ICollisionCallback
{
    public enum MineState { off, armed, chasing, anticipation }
    private MineState state = MineState.off;
    public BoplFixedMath.Fix HoverStr = BoplFixedMath.Fix.One;
    public BoplFixedMath.Fix HoverPeriod = BoplFixedMath.Fix.One;
    public BoplFixedMath.Fix TimeBeforeArmed = 2;

    public SpriteRenderer Light;
    private BoplBody body;
    private IPhysicsCollider physicsCollider;
    private Item item;
    private SpriteRenderer spriteRen;
    private BoplFixedMath.Fix randomOffset;
    public LayerMask Igniters;
    public LayerMask ScansFor;
    private BoplFixedMath.Fix timeSinceSpawned = 0;
    private Vector2 originalLightScale;
    private float maxAlpha;

    [SerializeField]
    private AnimationCurve AnimateArmedFlash;

    public BoplFixedMath.Fix chaseTime = BoplFixedMath.Fix.Zero;
    private BoplFixedMath.Fix timeSinceAnticipation = BoplFixedMath.Fix.Zero;
    public float lightPeriod = 1;
    public float chasingBlinkSpeed = 0.25f;
    public BoplFixedMath.Fix chaseStrength = BoplFixedMath.Fix.One;
    private Vec2 prevChaseDir;
    [SerializeField]
    private BoplFixedMath.Fix scanRadius = 3f;
    private PhysicsParent[] scanHitsBuffer = new PhysicsParent[4];
    public BoplFixedMath.Fix shakeForce;
    public BoplFixedMath.Fix anticipationDuration = BoplFixedMath.Fix.One;
    public Explosion Explosion;
    public string SoundToPlayOnDetonation;

    public override void Init()
    {
        timeSinceSpawned = 0;
        // Multiplication binds first, so this is 1 - r * HoverPeriod; for example r = 0.5 and
        // HoverPeriod 1 give 0.5. The value shifts both the hover phase and the light's sine
        // blink, so mines spawned together do not move in step.
        randomOffset = 1 - Updater.RandomFix(0, 2) * HoverPeriod;
        prevChaseDir = Vec2.right;
    }

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        this.body = GetComponent<BoplBody>();
        this.spriteRen = GetComponent<SpriteRenderer>();
        this.physicsCollider = GetComponent<IPhysicsCollider>();
        this.physicsCollider.RegisterCollisionCallback(this);
        this.item = GetComponent<Item>();
        Color c = Light.color;
        // maxAlpha is captured after this override, so every later alpha in Update is a fraction
        // of this value.
        c.a = 0.7843137f;
        Light.color = c;
        maxAlpha = Light.color.a;
        originalLightScale = new Vector2(0.17083333333f, 0.17083333333f);

        state = MineState.off;
    }

    private void Update()
    {
        if (state == MineState.chasing || state == MineState.anticipation)
        {
            // timeSinceSpawned only advances in LateUpdateSim, so the blink freezes whenever the
            // sim skips the mine. With the default speed 0.25, t stays in [0, 0.25), which keeps
            // alpha between 0.5 and about 0.56 of maxAlpha.
            float t = (float)timeSinceSpawned % chasingBlinkSpeed;
            Light.transform.localScale = originalLightScale + Vector2.one * AnimateArmedFlash.Evaluate(t) * 0.25f;
            Light.color = new Color(Light.color.r, Light.color.g, Light.color.b, 0.25f * (2.0f + t) * maxAlpha);
            return;
        }
        if (timeSinceSpawned < TimeBeforeArmed)
        {
            Light.color = new Color(Light.color.r, Light.color.g, Light.color.b, 0);
        }
        else
        {
            float alpha = Mathf.Sin((float)timeSinceSpawned * lightPeriod + (float)randomOffset);
            // Maps the sine from [-1, 1] into [0.4, 0.9] of maxAlpha.
            alpha = (1 + alpha) * 0.25f + 0.4f;
            if (timeSinceSpawned - TimeBeforeArmed > 0 && timeSinceSpawned - TimeBeforeArmed < 1)
            {
                // For the first second after arming, alpha cannot drop below a fade from 1 to 0;
                // for example, 0.3 s after arming the floor is 0.7.
                alpha = Mathf.Max(Mathf.Lerp(1.0f, 0.0f, (float)timeSinceSpawned - (float)TimeBeforeArmed), alpha);
                Light.transform.localScale = originalLightScale + Vector2.one * AnimateArmedFlash.Evaluate((float)timeSinceSpawned - (float)TimeBeforeArmed) * 0.25f;
            }

            Light.color = new Color(Light.color.r, Light.color.g, Light.color.b, alpha * maxAlpha);
        }
    }

    public override void UpdateSim(BoplFixedMath.Fix SimDeltaTime) { }

    /// <summary>
    /// Returns the first hit in the circle whose scale-adjusted radius is scanRadius * collider
    /// scale, or null if none qualifies. A hit without an IPlayerIdHolder is returned as is. A
    /// player is skipped if it is not found, is invisible, is the mine's owner or is on the owner's
    /// team.
    /// </summary>
    private FixTransform ScanForPlayers()
    {
        int num_hits = 0;
        num_hits = DetPhysics.Get().CircleCastAll(body.position, scanRadius * physicsCollider.Scale, ScansFor, ref scanHitsBuffer);
        for (int i = 0; i < num_hits; i++)
        {
            var idHolder = scanHitsBuffer[i].fixTrans.GetComponent<IPlayerIdHolder>();
            if (idHolder != null)
            {
                Player target = PlayerHandler.Get().GetPlayer(idHolder.GetPlayerId());
                // If the owner is no longer found, item_owner is null and only the target checks
                // apply.
                Player item_owner = PlayerHandler.Get().GetPlayer(item.OwnerId);
                if (target == null
                 || target.isInvisible
                 || (item_owner != null && idHolder.GetPlayerId() == item_owner.Id)
                 || (item_owner != null && item_owner.Team == target.Team))
                {
                    continue;
                }
            }
            return scanHitsBuffer[i].fixTrans;
        }
        return null;
    }

    public override void LateUpdateSim(BoplFixedMath.Fix simDeltaTime)
    {
        Player player = PlayerHandler.Get().GetPlayer(item.OwnerId);
        // While time is stopped, the mine freezes completely, including timers and hover, unless
        // its owner is protected from time stop.
        if(GameTime.IsTimeStopped() && (player == null || !player.isProtectedFromTimeStop))
        {
            return;
        }
        timeSinceSpawned += simDeltaTime;
        // Vertical-only force that swings between -HoverStr and +HoverStr as the cosine cycles.
        BoplFixedMath.Fix yDisplacement = BoplFixedMath.Fix.Cos(timeSinceSpawned * HoverPeriod + randomOffset);
        body.AddForce(new Vec2(BoplFixedMath.Fix.Zero, yDisplacement * HoverStr), ForceMode2D.Force);

        if (state == MineState.off)
        {
            if (timeSinceSpawned >= TimeBeforeArmed)
            {
                AudioManager.Get().Play("mineArmed");
                state = MineState.armed;
            }
        }
        else if (state == MineState.armed)
        {
            // Even when the owner is protected from time stop, a stopped clock blocks scanning
            // here, so the mine can arm but not start chasing.
            if (!GameTime.IsTimeStopped() && !body.IsBeingHeld())
            {
                FixTransform target = this.ScanForPlayers();
                if (target != null)
                {
                    state = MineState.chasing;
                    var dir = ((target.position - body.position));
                    prevChaseDir = Vec2.NormalizedSafe(dir);

                    AudioManager.Get().Play("mineArmedDouble");
                }
            }
        }
        else if (state == MineState.chasing)
        {
            if (!GameTime.IsTimeStopped() && !body.IsBeingHeld())
            {
                // Counts chase time through GameTime.FixedDeltaTime for the owner rather than raw
                // simDeltaTime. After the switch to anticipation, the rest of this tick still
                // scans and pushes.
                timeSinceAnticipation += GameTime.FixedDeltaTime(item.OwnerId, simDeltaTime);
                if (timeSinceAnticipation > chaseTime)
                {
                    timeSinceAnticipation = 0;
                    state = MineState.anticipation;

                    AudioManager.Get().Play("mineAnticipation");
                }

                FixTransform target = this.ScanForPlayers();
                if (target != null && !target.IsDestroyed)
                {
                    var dir = ((target.position - body.position));
                    // Detonates within 2 units, a squared distance of 4; for example, dir (1.5, 1)
                    // gives 3.25. Unlike the scan radius, this distance is not multiplied by
                    // collider scale.
                    if (Vec2.SqrMagnitude(dir) < 2 * 2)
                    {
                        this.Detonate();
                        return;
                    }
                    else
                    {
                        prevChaseDir = Vec2.NormalizedSafe(dir);
                    }
                }
                // Applied on every chasing tick, including when no target is found, along the last
                // known direction.
                body.AddForce(prevChaseDir * chaseStrength, ForceMode2D.Force);
            }
        }
        else if (state == MineState.anticipation)
        {
            if (!GameTime.IsTimeStopped())
            {
                timeSinceAnticipation += GameTime.FixedDeltaTime(item.OwnerId, simDeltaTime);
                if (timeSinceAnticipation >= anticipationDuration)
                {
                    this.Detonate();
                }
                else
                {
                    this.Anticipation(timeSinceAnticipation);
                }
            }
        }
    }

    private Vec2 prevRandVector;
    private Vec2 prevVelocityChange;

    public void OnCollide(CollisionInformation collision)
    {
        // Bit test of the collision layer against the mask; for example, layer 8 tests bit 256.
        if (((1 << collision.layer) & Igniters.value) != 0)
        {
            // Off mines ignore igniters, and a mine already in anticipation keeps its running
            // timer.
            if (state != MineState.anticipation && state != MineState.off)
            {
                // Lethal terrain only ignites the mine when tagged ChainLightning, and the hurtbox
                // of whoever holds the mine with a magnet gun never ignites it.
                if ((collision.layer == LayerMask.NameToLayer("LethalTerrain") && !collision.colliderPP.fixTrans.CompareTag("ChainLightning")) || (body.IsBeingHeld() && body.magnetGunHolder.hurtbox.HierarchyNumber == collision.colliderPP.hierarchyNumber)) return;
                // Starts the countdown at 80%, leaving 20% of anticipationDuration; with a
                // duration of 1 that is 0.2 s. The shake also starts at 80% strength.
                timeSinceAnticipation = anticipationDuration * (BoplFixedMath.Fix)0.8;
                state = MineState.anticipation;

                AudioManager.Get().Play("mineAnticipation");
            }
        }
    }

    /// <summary>
    /// Tints the light with the material's _ShadowColor but keeps the light's current alpha;
    /// blackSlime materials force the tint to white.
    /// </summary>
    public void SetMaterial(Material playerMaterial)
    {
        this.spriteRen.material = playerMaterial;
        float a = Light.color.a;
        Color shadowColor = playerMaterial.GetColor("_ShadowColor");
        if (playerMaterial.name.StartsWith("blackSlime"))
        {
            shadowColor.r = 1;
            shadowColor.g = 1;
            shadowColor.b = 1;
        }
        shadowColor.a = a;
        Light.color = shadowColor;
    }

    private void Anticipation(BoplFixedMath.Fix timePassed)
    {
        // Shake strength grows linearly from zero to shakeForce over anticipationDuration.
        var shake = BoplFixedMath.Fix.Lerp(BoplFixedMath.Fix.Zero, shakeForce, timePassed / anticipationDuration);
        Shake(shake);
    }

    public void Detonate()
    {
        Explosion exp = FixTransform.InstantiateFixed(Explosion, body.position);
        // The explosion copies the mine's collider scale and owner, so a scaled mine gives a
        // scaled blast credited to the same player.
        exp.GetComponent<IPhysicsCollider>().Scale = this.physicsCollider.Scale;
        exp.PlayerOwnerId = item.OwnerId;

        if (SoundToPlayOnDetonation != null)
        {
            AudioManager.Get().Play(SoundToPlayOnDetonation);
        }

        Updater.DestroyFix(gameObject);
    }

    private void Shake(BoplFixedMath.Fix shake)
    {
        // Removes the previous call's displacement first, so forces applied between ticks are kept
        // and shaking adds no drift. Traced from a resting base P, successive calls leave the body
        // at P + r1, then P + r2 - r1, then P + r3 - r2, where rn is the scaled random vector of
        // call n.
        body.position = body.position - prevVelocityChange;

        var randVector = Updater.RandomInsideUnitCircle() * shake * 3;
        var velocityChange = randVector - prevRandVector;
        body.position = body.position + velocityChange;

        this.prevRandVector = randVector;
        this.prevVelocityChange = velocityChange;
    }
}
