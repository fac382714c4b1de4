/*
 * Runs the slime's roll ability from entry to exit. OnEnterAbility resets state from the player's
 * PlayerInfo and starts charging. Each UpdateSim first runs OldUpdate, which counts charge time
 * and handles the jump and ability buttons. Once a full charge is released on ground, OldUpdate
 * calls ReleaseDash to start the damaging dash, then moves the body along its platform. UpdateSim
 * then sets the grounded speed from speedCurve or applies air movement and gravity; a quick
 * release in the air becomes a short jump. Every exit goes through ExitAbility(AbilityExitInfo),
 * which packs position, velocities and grounding into the info given to Ability.ExitAbility.
 */
using UnityEngine;
using BoplFixedMath;

public class Roll : MonoUpdatable, IAbilityComponent
{

    public Fix MaxSpeed;
    public Fix MinSpeed;
    public AnimationCurveFixed speedCurve;
    public AnimationCurveFixed trailWidthCurve;
    public GameObject rollWave;
    SpriteAnimator rollAnimator;
    public AnimationData animData;

    Fix secondsCharged = Fix.Zero;
    public Fix maxDuration = 10;
    public Fix trailWidthMultiplier = 0.005f;
    /// <summary>
    /// Seconds of holding the ability button needed for a full charge; shorter holds end in an exit
    /// or a short jump instead of a dash.
    /// </summary>
    public Fix chargeTime = 1;
    /// <summary>
    /// Dash length in seconds: timeSinceRelease is divided by it to sample speedCurve, and the
    /// ability exits once it is exceeded.
    /// </summary>
    public Fix dashTime = 2;

    ParticleSystem particle;
    public ParticleSystem DashTrailPrefab;
    public Fix ParticleLifeTimeAfterExit;
    public SpriteRenderer slimeTrail;
    private const string col = "_ShadowColor";

    [SerializeField]
    Fix MoveCollisionDensity = 1;
    /// <summary>
    /// Filled with -1 before each Move and passed by ref to every platform-swap step of that Move.
    /// </summary>
    int[] platformHopBuffer = new int[5];
    PhysicsParent[] collidersBuffer = new PhysicsParent[10];

    /// <summary>
    /// Positions of the intermediate sub-steps of the last Move, at most 30; enabled entries always
    /// form a run from index 0, which CollideExtraHurtBoxes relies on.
    /// </summary>
    Vec2[] extraHurtBoxesPos = new Vec2[30];
    bool[] extraHurtBoxesEnabled = new bool[30];

    AnimateVelocity groundAV;
    [SerializeField]
    Fix platformTurnSpeed = 5;

    public AnimationCurveFixed chargingMovement;
    public LayerMask collidesWith;

    private PlayerInfo playerInfo;
    private bool movingRight;
    private Fix topSpeed = Fix.Zero;
    private Fix groundedSpeed = Fix.Zero;
    private Fix timeSinceRelease = Fix.Zero;
    private bool isCharging;
    private SpriteAnimator animator;
    private SpriteRenderer spriteRen;
    private PlayerBody body;
    private Ability ability;
    private DPhysicsCircle hurtBox;
    private PlayerPhysics playerPhysics;
    private DestroyIfOutsideSceneBounds destroyOutsideScene;
    private PlayerCollision playerCol;
    private Player player;
    /// <summary>
    /// Set once the jump button is seen up after entry, so a jump held while entering does not
    /// cancel the roll at once.
    /// </summary>
    private bool jumpButtonHasBeenUp;
    /// <summary>
    /// Set when a full charge is released, and the dash starts on the next grounded tick;
    /// ExitAbility also sets it, which stops OnEnable from reactivating the trail.
    /// </summary>
    private bool waitingToRelease;
    /// <summary>
    /// Makes the fully-charged animation and sound fire once per use.
    /// </summary>
    private bool hasCharged;
    private bool isShortJumping;

    /// <summary>
    /// Used only by ShortJump, swapped in and restored around that one jump.
    /// </summary>
    [SerializeField]
    private Fix shortJumpStr = 10f;
    public Fix EarlyReleaseJumpStr;

    /// <summary>
    /// Ignores the multiplier and copies the transform's current x and y scale onto the trail, so x
    /// may be negative from facing.
    /// </summary>
    public void OnScaleChanged(Fix scaleMultiplier)
    {
        if (particle != null)
        {
            particle.transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, 1);
        }
    }

    public override void Init()
    {
        
    }

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        animator = GetComponent<SpriteAnimator>();
        spriteRen = GetComponent<SpriteRenderer>();
        body = GetComponent<PlayerBody>();
        hurtBox = GetComponent<DPhysicsCircle>();
        ability = GetComponent<Ability>();
        playerPhysics = GetComponent<PlayerPhysics>();
        rollAnimator = rollWave.GetComponent<SpriteAnimator>();
        destroyOutsideScene = GetComponent<DestroyIfOutsideSceneBounds>();
        playerCol = GetComponent<PlayerCollision>();
    }

    /// <summary>
    /// Creates the trail and colors it from the player's shadow color. The gradient starts 65%
    /// toward the complement, the hue shifted by half and wrapped; it reaches the player color at
    /// 16.7% of life and black at the end. FollowTransform then tracks this player.
    /// </summary>
    private void SpawnParticleTrails()
    {
        particle = Instantiate(DashTrailPrefab);
        particle.transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, 1);

        Color playerColor = spriteRen.material.GetColor(col);

        Color complement = (Color.white * 0.5f - playerColor * 0.5f) * 2;
        Color.RGBToHSV(playerColor, out float h, out float s, out float v);
        complement = Color.HSVToRGB((h + 0.5f) % 1, s, v);

        var trails = particle.colorOverLifetime;
        Gradient grad = new Gradient();
        grad.SetKeys(
            new GradientColorKey[]
            {
                new GradientColorKey(Color.Lerp(playerColor, complement, 0.65f), 0),
                new GradientColorKey(playerColor, 0.167f),
                new GradientColorKey(Color.black, 1),
            },
            new GradientAlphaKey[0]);

        trails.color = grad;

        {
            var o = particle.gameObject.GetComponent<FollowTransform>();
            if (o != null)
            {
                o.Leader = transform;
            }
            o.Init();
        }
    }

    public void OnEnterAbility()
    {
        // Squishable while charging; ReleaseDash turns this off.
        playerCol.isSquishable = true;

        spriteRen.enabled = true;
        secondsCharged = Fix.Zero;
        waitingToRelease = false;

        playerInfo = ability.GetPlayerInfo();
        player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);
        spriteRen.material = playerInfo.playerMaterial;
        slimeTrail.material = playerInfo.playerMaterial;

        movingRight = playerInfo.isFacingRight;
        body.rotation = playerInfo.rotation;
        isCharging = true;
        isShortJumping = false;
        hasCharged = false;
        jumpButtonHasBeenUp = false;

        topSpeed = Fix.Zero;
        groundedSpeed = Fix.Zero;

        timeSinceRelease = Fix.Zero;

        animator.beginAnimThenPlayAnim(animData.GetAnimation("startup"), animData.GetAnimation("loop"));

        rollAnimator.beginAnimation(animData.GetAnimation("wave"));

        AudioManager.Get().Play("rollCharge");
        player.Rumble(Rumble.BuildTension);

        playerPhysics.SyncPhysicsTo(playerInfo);
        hurtBox.UpdatePhysicsPositions();

        // Keeps a fifth of incoming external velocity; grounded entries drop all self-imposed
        // velocity, airborne ones keep only its vertical part.
        body.externalVelocity = playerInfo.externalVelocity * 0.2;

        if (playerInfo.isGrounded)
        {
            groundAV = playerPhysics.getAttachedGround().GetComponent<AnimateVelocity>();
            body.selfImposedVelocity = Vec2.zero;
        }
        else
        {
            body.selfImposedVelocity = new Vec2(Fix.Zero, body.selfImposedVelocity.y);
        }

        // Charging is harmless; only ReleaseDash turns contact kills on.
        ability.KillPlayersOnContact = false;

        // Facing right gives a negative x scale; the x size is rebuilt from y so repeated entries
        // do not compound the sign.
        int side = movingRight ? -1 : 1;
        transform.localScale = new Vector3(transform.localScale.y * side, transform.localScale.y, transform.localScale.z);
    }

    void syncTrailMaterials(Material playerMat, Material trailMat)
    {
        trailMat.SetColor(col, playerMat.GetColor(col));
    }

    private void ExitAbility()
    {
        ExitAbility(default);
    }

    public void ExitAbility(AbilityExitInfo exitInfo)
    {
        // Only clears the rumble this ability started, leaving other rumble states alone.
        if (player.RumbleState == Rumble.BuildTension) {
            player.Rumble(Rumble.None);
        }
        groundAV = null;
        secondsCharged = Fix.Zero;

        waitingToRelease = true;
        body.rotation = 0;

        exitInfo.groundedSpeed = Vec2.Magnitude(body.Velocity);
        exitInfo.isGrounded = playerPhysics.IsGrounded();
        exitInfo.isFacingRight = playerInfo.isFacingRight;
        exitInfo.radius = playerPhysics.radius;

        if (playerPhysics.IsGrounded())
        {
            Vec2 normal = playerPhysics.getAttachedGround().currentNormal(body);
            // Shifts the exit point against the surface normal by the radius difference, so the
            // next form, with playerInfo.radius, rests on the surface: roll radius 2 and player
            // radius 1.5 move it 0.5.
            exitInfo.position = body.position - normal * PlayerAbilityRadiusDiff();
            exitInfo.currentlyAttachedGround = playerPhysics.getAttachedGround();
            exitInfo.groundedLocalPosition = playerPhysics.LocalPlatformPos;
        }
        else
        {
            exitInfo.position = body.position;
        }
        exitInfo.selfImposedVelocity = body.selfImposedVelocity;
        exitInfo.externalVelocity = body.externalVelocity;
        exitInfo.lastSprite = spriteRen.sprite;

        if (particle != null)
        {
            // Play then Stop leaves the trail no longer emitting, while particles already out
            // finish their lifetime.
            particle.Play();
            particle.Stop();
        }

        ability.ExitAbility(exitInfo);
    }

    Fix PlayerAbilityRadiusDiff()
    {
        return playerPhysics.radius - playerInfo.radius;
    }

    /// <summary>
    /// Clears both buffers, and while charging only runs playerPhysics.Move with zero motion.
    /// Otherwise it splits speed into equal sub-steps along the platform. Each step's position is
    /// recorded for CollideExtraHurtBoxes and the trail is simulated there. It then aligns to the
    /// ground, collides the recorded positions and tests for dropping off.
    /// </summary>
    private void Move(Fix speed, Fix simDeltaTime)
    {
        for (int i = 0; i < extraHurtBoxesPos.Length; i++)
        {
            extraHurtBoxesEnabled[i] = false;
        }

        for (int i = 0; i < platformHopBuffer.Length; i++)
        {
            platformHopBuffer[i] = -1;
        }

        const int extraHurtBoxesCount = 30;

        if (isCharging)
        {
            playerPhysics.Move(Vec2.zero, simDeltaTime, true);
            return;
        }

        Fix fakeMove = speed;

        //So we'll call MoveAlongCurrentPlatForm a bunch of times for interpolation reasons.
        int frames = (int)((Fix.Abs(fakeMove) * GameTime.FixedDeltaTime(player.Id, GameTime.FixedTimeStep) * MoveCollisionDensity) / hurtBox.radius) + 1;
        Fix framesF = (Fix)frames + (Fix)1; // we want to move this total amount
        Fix moveThisManyForEachIter = ((Fix)1 / framesF) * fakeMove;

        // The trail is simulated once per step, frames times in all, so together the steps advance
        // it one full tick.
        float interpInfo = (float)GameTime.FixedDeltaTime(player.Id, GameTime.FixedTimeStep) / frames;

        // With no usable ground, only the drop test runs and nothing moves.
        if (playerPhysics.getAttachedGround() == null || playerPhysics.getAttachedGround().IsDestroyed)
        {
            playerPhysics.DropPlatformTest();
            return;
        }
        for (int i = 1; i < frames; i++)
        {
            playerPhysics.MoveAlongCurrentPlatFormSwapIfBlocked(body, playerPhysics.radius, moveThisManyForEachIter, GameTime.FixedDeltaTime(player.Id, GameTime.FixedTimeStep), ref platformHopBuffer);
            Vec2 pos = playerPhysics.getAttachedGround().PositionFromLocalPlayerPos(playerPhysics.LocalPlatformPos, playerPhysics.radius);

            // Loop steps fill indexes 0 to frames - 2, capped at 29; the final step after the loop
            // is not recorded.
            if(i <= extraHurtBoxesCount)
            {
                extraHurtBoxesPos[i - 1] = pos;
                extraHurtBoxesEnabled[i - 1] = true;
            }

            if (particle != null)
            {
                particle.transform.position = pos;
                particle.Simulate(interpInfo);
            }
        }


        playerPhysics.MoveAlongCurrentPlatFormSwapIfBlocked(body, playerPhysics.radius, moveThisManyForEachIter, GameTime.FixedDeltaTime(player.Id, GameTime.FixedTimeStep), ref platformHopBuffer);

        if (particle != null)
        {
            particle.transform.position = playerPhysics.getAttachedGround().PositionFromLocalPlayerPos(playerPhysics.LocalPlatformPos, playerPhysics.radius);
            particle.Simulate(interpInfo);
        }

        playerPhysics.AlignToGround();

        for(int i = 0; i < extraHurtBoxesPos.Length; i++)
        {
            Vec2 pos = extraHurtBoxesPos[i];
            Debug.DrawRay(pos, Vector2.up * (float)hurtBox.radius, Color.red);
            Debug.DrawRay(pos, Vector2.down * (float)hurtBox.radius, Color.red);
            Debug.DrawRay(pos, Vector2.right * (float)hurtBox.radius, Color.red);
            Debug.DrawRay(pos, Vector2.left * (float)hurtBox.radius, Color.red);
        }


        CollideExtraHurtBoxes();

        playerPhysics.DropPlatformTest();
    }

    /// <summary>
    /// Makes each recorded sub-step position collide both ways. First, each collider found by a
    /// circle cast there gets OnCollide with this object's circle. Then the hurt box is moved to
    /// that position, given OnCollide for each collider, and put back.
    /// </summary>
    void CollideExtraHurtBoxes()
    {
        Fix radius = hurtBox.radius;
        Circle circle = new Circle
        {
            center = hurtBox.position,
            radius = radius,
            layer = gameObject.layer,
        };

        for (int i = 0; i < extraHurtBoxesPos.Length; i++)
        {
            if (!extraHurtBoxesEnabled[i])
            {
                // Enabled entries are contiguous from index 0, so the first disabled one ends the
                // scan.
                return;
            }

            Vec2 pos = extraHurtBoxesPos[i];

            int count = DetPhysics.Get().CircleCastAll(pos, radius, collidesWith, ref collidersBuffer);

            circle.center = extraHurtBoxesPos[i]; 

            Vec2 position = circle.center;

            Debug.DrawRay(position, Vector2.up * (float)radius, Color.red);
            Debug.DrawRay(position, Vector2.down * (float)radius, Color.red);
            Debug.DrawRay(position, Vector2.right * (float)radius, Color.red);
            Debug.DrawRay(position, Vector2.left * (float)radius, Color.red);

            for (int j = 0; j < count; j++)
            {
                var ci = new CollisionInformation()
                {
                    collider = circle,
                    colliderImpactVelocity = body.Velocity,
                    colliderPP = hurtBox.GetPhysicsParent(),

                    contactPoint = position,

                    layer = gameObject.layer,
                    pp = collidersBuffer[j],
                };
                collidersBuffer[j].collisionCallback.OnCollide(ci);
            }

            // Collision callbacks can destroy the hurt box, so stop before using it again.
            if (hurtBox == null || hurtBox.IsDestroyed) return;

            Vec2 actualPos = hurtBox.position;
            for(int j = 0; j < count; j++)
            {
                //first we need to get the center
                circle.center = collidersBuffer[j].fixTrans.position;
                //and the layer
                circle.layer = collidersBuffer[j].fixTrans.gameObject.layer;
                CollisionInformation ci = new CollisionInformation()
                {
                    collider = circle,
                    colliderImpactVelocity = -body.Velocity,
                    colliderPP = collidersBuffer[j],
                    contactPoint = position,
                    layer = circle.layer,
                    pp = hurtBox.GetPhysicsParent(),
                };

                hurtBox.position = pos;
                hurtBox.OnCollide(ci);
            }
            hurtBox.position = actualPos;

        }
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        if (!player.JumpButton_isDown())
        {
            jumpButtonHasBeenUp = true;
        }

        // OldUpdate runs first and may exit the ability; the IsEnabled check then ends the tick if
        // the component is no longer enabled.
        OldUpdate(simDeltaTime);

        if (!IsEnabled())
        {
            return;
        }

        if (playerPhysics.IsGrounded())
        {
            Vec2 forwards = playerPhysics.getAttachedGround().forwardsDirection(body);
            forwards *= movingRight ? 1 : -1;

            if (isCharging)
            {
                groundedSpeed = Fix.Zero;
                forwards *= -1;
            }
            else
            {
                // speedCurve is sampled at the fraction of dashTime elapsed, clamped to 0..1,
                // times topSpeed; e.g. dashTime 2 and timeSinceRelease 1 sample at 0.5, a value
                // 0.8 gives 0.8 × MaxSpeed, then signed by direction.
                groundedSpeed = Fix.Clamp01((speedCurve.Evaluate(timeSinceRelease / dashTime))) * topSpeed;
            }
            groundedSpeed *= movingRight ? 1 : -1;
        }
        else
        {
            if (!isCharging && !isShortJumping)
            {
                playerPhysics.AirealMovement(movingRight ? 1 : -1, simDeltaTime);
            }

            playerPhysics.AddGravityFactor();

            // A landing during a short jump ends the ability flagged as just landed; otherwise a
            // short jump ends once its vertical velocity turns negative.
            if (playerPhysics.VelocityBasedRaycasts(true, simDeltaTime))
            {
                if (isShortJumping)
                {
                    AbilityExitInfo jsoo = new AbilityExitInfo();
                    jsoo.justlanded = true;
                    ExitAbility(jsoo);
                    return;
                }
            }

            if (isShortJumping && body.selfImposedVelocity.y < 0)
            {
                ExitAbility();
                return;
            }
        }
    }

    void OldUpdate(Fix simDeltaTime)
    {
        if (playerPhysics.IsGrounded())
        {
            // Ground that vanished or was deactivated ends the roll in the air.
            if (playerPhysics.getAttachedGround() == null || !playerPhysics.getAttachedGround().ThisGameObject().activeInHierarchy)
            {
                playerPhysics.UnGround(true, true);
                ExitAbility();
                return;
            }
        }

        
        if (isCharging)
        {
            secondsCharged += GameTime.FixedDeltaTime(playerInfo.playerId, simDeltaTime);

            // A fresh jump press while charging jumps and exits; while dashing it leaves the
            // platform with three quarters of the grounded speed along the body's right.
            if (jumpButtonHasBeenUp && player.JumpButton_isDown())
            {
                playerPhysics.Jump();
                AudioManager.Get().Play("slimeJump" + player.Id.ToString());
                ExitAbility();
                return;
            }
        }
        else
        {
            timeSinceRelease += GameTime.FixedDeltaTime(playerInfo.playerId, simDeltaTime);

            if (jumpButtonHasBeenUp && player.JumpButton_isDown())
            {
                Vec2 vel = (groundedSpeed * body.right);
                playerPhysics.UnGround(true, true);

                body.selfImposedVelocity = vel * 0.75f;
                ExitAbility();
                return;
            }
        }

        if (isCharging)
        {
            if (!player.AbilityButtonIsDown(playerInfo.AbilityButtonUsedIndex012))
            {
                // On releasing the ability button, a full charge queues the dash; a short charge
                // exits on the ground or short-jumps in the air.
                if (secondsCharged >= chargeTime)
                {
                    waitingToRelease = true;
                    body.AttachRope(null, body.topAttachment);
                }
                else
                {
                    if (playerPhysics.IsGrounded())
                    {
                        
                        ExitAbility(new AbilityExitInfo { justlanded = true });
                        return;
                    }
                    else
                    {
                        ShortJump();
                    }
                }
            }
        }

        // timeSinceRelease only grows after the dash starts, so this ends dashes, never charging.
        if (timeSinceRelease > dashTime)
        {
            ExitAbility();
            return;
        }


        // Fires once when the charge completes, unless a short jump has started.
        if (!hasCharged)
        {
            if (secondsCharged >= chargeTime && !isShortJumping)
            {
                hasCharged = true;
                if (player.RumbleState == Rumble.BuildTension) {
                    player.Rumble(Rumble.None);
                }
                rollAnimator.beginAnimation(animData.GetAnimation("bigWave"));
                animator.beginAnimation(animData.GetAnimation("rollFast"));
                AudioManager.Get().Play("rollReady");
            }
        }

        // The dash starts only on ground; a full charge released in the air waits here until
        // landing.
        if(waitingToRelease && playerPhysics.IsGrounded())
        {
            ReleaseDash();
        }

        if (playerPhysics.IsGrounded())
        {
            Move(groundedSpeed, simDeltaTime);
        }

        // The wave shows while grounded and not yet dangerous, that is, during charging.
        rollWave.SetActive(playerPhysics.IsGrounded() && !ability.KillPlayersOnContact);
    }

    private void OnEnable()
    {
        // Reactivates an existing trail only when no release is pending.
        if(!waitingToRelease && particle != null)
        {
            particle.GetComponent<FollowTransform>()?.AlignPositionInstantly();
            particle.gameObject.SetActive(true);
        }    
    }

    private void OnDestroy()
    {
        if (particle != null)
        {
            particle.Play();
            particle.Stop();
        }
    }

    private void OnDisable()
    {
        if (particle != null)
        {
            particle.Play();
            particle.Stop();
        }
    }

    /// <summary>
    /// Starts the dash. The own hurt box goes into PlayerCollision's first ignored-collider slot
    /// and squishing is turned off. The trail is spawned or realigned. Contact kills come on,
    /// charging ends, and topSpeed becomes MaxSpeed for UpdateSim's speed curve.
    /// </summary>
    private void ReleaseDash()
    {
        playerCol.ignoredCollider[0] = hurtBox;
        playerCol.isSquishable = false;

        if (player.RumbleState == Rumble.BuildTension) {
            player.Rumble(Rumble.None);
        }

        waitingToRelease = false;
        //this is when the wave comes

        if (particle == null)
        {
            SpawnParticleTrails();
        }
        else
        {
            particle.GetComponent<FollowTransform>().AlignPositionInstantly();
            particle.gameObject.SetActive(true);
        }

        ability.KillPlayersOnContact = true;
        isCharging = false;

        topSpeed = MaxSpeed;

        animator.beginAnimation(animData.GetAnimation("ball"));

        AudioManager.Get().Play("rollRelease");
    }

    /// <summary>
    /// Ends charging without a dash and jumps with shortJumpStr, restoring the previous jump
    /// strength right after so only this jump uses it.
    /// </summary>
    private void ShortJump()
    {
        rollWave.SetActive(false);
        isCharging = false;

        isShortJumping = true;
        Fix oldJump = playerPhysics.jumpStrength;
        playerPhysics.jumpStrength = shortJumpStr;
        playerPhysics.Jump();
        playerPhysics.jumpStrength = oldJump;
    }
}
