/*
 * Runs a channelled spell ability: on entry the player stops moving, hovers with zero gravity and
 * shows a darkness aura, and holding the ability button long enough casts a spell object at the
 * player's position. OnEnterAbility resets state and starts BeginChanneling, either directly or as
 * an animation callback when grounded. UpdateSim then advances the timer each simulation tick and,
 * while airborne, pushes the player out of platforms, checks for squishing and damps velocity.
 * Releasing the button before castTime cancels and exits at once; reaching castTime plays the cast
 * animation, whose callback Cast spawns the spell and chains into ExitAbility. Update handles
 * per-frame music fading and the looping sound.
 */
using BoplFixedMath;
using UnityEngine;

public class CastSpell : MonoUpdatable, IAbilityComponent
{
    [SerializeField]
    private AnimationData animData;
    [SerializeField]
    private DarknessAura Aura;
    [SerializeField]
    private Fix castTime;
    [SerializeField]
    private GameObject spell;
    [SerializeField]
    private Vec2 centerOffset;
    [SerializeField]
    private Vec2 ExitAbilityOffset;
    [SerializeField]
    private bool affectMusicVolume;
    [SerializeField]
    private Fix timeBeforeMuted;
    [SerializeField]
    private AnimationCurve cameraShake;
    [SerializeField]
    private Fix OscillateAmplitude = 0.2F;
    [SerializeField]
    private Fix OscillateFrequency = 3;
    [SerializeField]
    private string soundEffectOnCast;
    [SerializeField]
    private Fix delayBeforeOnCastSoundEffect = Fix.Zero;
    [SerializeField]
    private string soundLoopOnEntry;
    [SerializeField]
    private Fix delayBeforeMusicFadeIn = Fix.Zero;
    [SerializeField]
    private bool onlyCastableOnce;
    [SerializeField]
    private float musicFadeStrength = 0.5f;

    private PlayerInfo playerInfo;
    private bool hasFired;
    private bool isCastingSpell;
    private SpriteAnimator animator;
    private SpriteRenderer spriteRen;
    private PlayerBody body;
    private Ability ability;
    private PlayerPhysics physics;
    private DPhysicsCircle bigCollider;
    private ShakableCamera shakeCam;
    /// <summary>
    /// Simulation time since entering the ability, reset in OnEnterAbility; compared with castTime
    /// to choose between cancel and cast, and to drive the unstable aura and camera shake.
    /// </summary>
    private Fix timeSinceActivation = Fix.Zero;
    private FixTransform fixTrans;
    private PlayerCollision playerCol;
    private Vec2 positionOnEntry;
    private bool hasPlayedSound = false;
    private Player player;

    public LayerMask platformPushLayerMask;
    public LayerMask squishLayerMask;

    public Fix pushOutOfPlatformsSpeed = Fix.One;
    public Fix airResistance01 = Fix.One;
    public Fix inverseMass;
    /// <summary>
    /// Reused buffer of five entries, passed by ref to both circle casts in UpdateSim so no array
    /// is allocated per tick; the second cast overwrites the first cast's results.
    /// </summary>
    private PhysicsParent[] circleCastResults = new PhysicsParent[5];
    /// <summary>
    /// Makes the unstable aura and tension rumble start once per activation; cleared in
    /// OnEnterAbility.
    /// </summary>
    private bool hasStartedUnstable;

    public override void Init()
    {
    }

    public void OnScaleChanged(Fix scaleMultiplier)
    {
    }

    void Awake()
    {
        // Registering makes the Updater call UpdateSim each simulation tick; the components below
        // are looked up on this GameObject, while the camera is found scene-wide.
        Updater.RegisterUpdatable(this);

        playerCol = GetComponent<PlayerCollision>();
        animator = GetComponent<SpriteAnimator>();
        spriteRen = GetComponent<SpriteRenderer>();
        body = GetComponent<PlayerBody>();
        ability = GetComponent<Ability>();
        physics = GetComponent<PlayerPhysics>();
        bigCollider = GetComponent<DPhysicsCircle>();
        shakeCam = FindObjectOfType<ShakableCamera>();
        fixTrans = GetComponent<FixTransform>();
    }

    public void OnEnterAbility()
    {
        playerInfo = ability.GetPlayerInfo();
        player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);
        spriteRen.material = playerInfo.playerMaterial;
        // Physics is synced to the stored player info first, so UpdatePhysicsPositions refreshes
        // the collider from the synced state.
        physics.SyncPhysicsTo(playerInfo);
        bigCollider.UpdatePhysicsPositions();
        body.selfImposedVelocity = Vec2.zero;
        body.externalVelocity = Vec2.zero;
        timeSinceActivation = Fix.Zero;
        positionOnEntry = fixTrans.position;
        // When grounded, idleToFall plays first and BeginChanneling runs as its completion
        // callback; airborne entry starts channeling immediately. The flags below are cleared in
        // this call on either branch.
        if (playerInfo.isGrounded)
        {
            animator.beginAnimThenDoAction(animData.GetAnimation("idleToFall"), BeginChanneling);
        }
        else
        {
            BeginChanneling();
        }

        hasFired = false;
        isCastingSpell = false;
        hasStartedUnstable = false;
    }

    private void BeginChanneling()
    {
        // Leaving the ground and zeroing gravity makes the player hover while channeling; both
        // velocities were already zeroed on entry.
        physics.UnGround();
        body.rotation = Fix.Zero;
        physics.gravity_modifier = Fix.Zero;
        Aura.gameObject.SetActive(true);
        Aura.RestartEffects();
        animator.beginAnimThenPlayAnim(animData.GetAnimation("fallToLoop"), animData.GetAnimation("loop"));
    }

    private void ExitAbility()
    {
        // Parameterless overload used as an animation callback; it passes a default exit info that
        // the other overload fills in.
        ExitAbility(default(AbilityExitInfo));
    }

    public void ExitAbility(AbilityExitInfo exitInfo)
    {
        // Stops the tension rumble started near the end of the cast timer, so exiting does not
        // leave it running; other rumble states are kept.
        if (player.RumbleState == Rumble.BuildTension)
        {
            player.Rumble(Rumble.None);
        }

        body.rotation = Fix.Zero;
        Aura.gameObject.SetActive(false);
        physics.UnGround();
        exitInfo.groundedSpeed = physics.groundedSpeed;
        exitInfo.isGrounded = physics.IsGrounded();
        // The exit position is shifted by ExitAbilityOffset times the player's scale, e.g. an
        // offset of (0, 1) at scale 2 places the player 2 units higher; external velocity is
        // dropped while self-imposed velocity carries over.
        exitInfo.position = body.position + ExitAbilityOffset * player.Scale;
        exitInfo.selfImposedVelocity = body.selfImposedVelocity;
        exitInfo.externalVelocity = Vec2.zero;
        exitInfo.currentlyAttachedGround = physics.getAttachedGround();
        exitInfo.groundedLocalPosition = physics.LocalPlatformPos;
        exitInfo.radius = physics.radius;
        exitInfo.lastSprite = null;
        ability.ExitAbility(exitInfo);
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        // On a live platform the player only rides it; the push-out, squish and damping steps run
        // only when airborne or when the ground is destroyed. Only this airborne branch returns
        // early during time stop.
        if (physics.IsGrounded() && physics.getAttachedGround() != null && !physics.getAttachedGround().IsDestroyed)
        {
            physics.MoveAlongCurrentPlatForm(simDeltaTime);
        }
        else
        {
            if (GameTime.IsTimeStopped() && !player.isProtectedFromTimeStop)
            {
                return;
            }

            // First cast finds platforms overlapping the player's circle; for rounded rectangles
            // the exact collision test yields a normal and penetration, and a force of -normal *
            // penetration * inverseMass pushes the player out, so deeper overlap pushes harder.
            int hits = DetPhysics.Get().CircleCastAll(fixTrans.position, bigCollider.radius, platformPushLayerMask, ref circleCastResults);
            
            if (hits > 0)
            {
                for (int i = 0; i < hits; i++)
                {
                    PhysicsParent otherCollider = circleCastResults[i];
                    DetPhysics detPhysics = DetPhysics.Get();

                    switch (otherCollider.monobehaviourCollider.shape)
                    {
                        case Shape.RoundedRect:
                            int circleIndex = detPhysics.circles.ColliderIndex(bigCollider.pp.instanceId);
                            int roundRectIndex = detPhysics.roundedRects.ColliderIndex(circleCastResults[i].instanceId);

                            CollisionManifold manifold = default(CollisionManifold);
                            if (PhysTools.CollisionTest(detPhysics.circles.colliders[circleIndex], detPhysics.roundedRects.colliders[roundRectIndex], ref manifold))
                            {
                                body.AddForce(-manifold.normal * manifold.penetration * inverseMass);
                            }
                            break;
                    }
                }
            }

            // Second cast uses the squish layers; at least two overlapping colliders are needed,
            // and the player dies as squished only if its center point lies inside one of them.
            // Returning right after the kill skips the rest of the tick.
            hits = DetPhysics.Get().CircleCastAll(fixTrans.position, bigCollider.radius, squishLayerMask, ref circleCastResults);
            
            if (hits >= 2)
            {
                for (int i = 0; i < hits; i++)
                {
                    PhysicsParent otherCollider = circleCastResults[i];
                    DetPhysics detPhysics = DetPhysics.Get();

                    bool overlap = false;
                    switch (otherCollider.monobehaviourCollider.shape)
                    {
                        case Shape.Circle:
                            overlap = detPhysics.circles.colliders[detPhysics.circles.ColliderIndex(otherCollider.instanceId)].OverlapPoint(fixTrans.position);
                            break;
                        case Shape.Box:
                            overlap = detPhysics.boxes.colliders[detPhysics.boxes.ColliderIndex(otherCollider.instanceId)].OverlapPoint(fixTrans.position);
                            break;
                        case Shape.RoundedRect:
                            overlap = detPhysics.roundedRects.colliders[detPhysics.roundedRects.ColliderIndex(otherCollider.instanceId)].OverlapPoint(fixTrans.position);
                            break;
                    }

                    if (overlap)
                    {
                        playerCol.killPlayer(Constants.ENVIRONMENTAL_PLAYER_ID, true, true, CauseOfDeath.Squished);
                        return;
                    }
                }
            }

            // Velocity is scaled by airResistance01 on every airborne tick, and a second time when
            // squared speed exceeds 35; with 0.9, fast motion is cut to 0.81 of itself per tick.
            body.selfImposedVelocity *= airResistance01;
            body.externalVelocity *= airResistance01;

            if (Vec2.SqrMagnitude(body.Velocity) > 35)
            {
                body.selfImposedVelocity *= airResistance01;
                body.externalVelocity *= airResistance01;
            } 
        }

        timeSinceActivation += GameTime.FixedDeltaTime(playerInfo.playerId, simDeltaTime);
        if (!isCastingSpell)
        {
            // Checked only until the cast starts: releasing the button before castTime cancels the
            // aura and exits, while passing castTime plays castSpell with Cast as its callback.
            // isCastingSpell stops this from triggering again during the cast animation.
            if (!player.AbilityButtonIsDown(playerInfo.AbilityButtonUsedIndex012) || timeSinceActivation > castTime)
            {
                hasFired = timeSinceActivation > castTime;
                if (!hasFired)
                {
                    Aura.CancelEffect();
                    Aura.gameObject.SetActive(false);
                    ExitAbility();
                    return;
                }

                animator.beginAnimThenDoAction(animData.GetAnimation("castSpell"), Cast);
                isCastingSpell = true;
            }

            
        }

        // The aura turns unstable and the rumble starts two seconds before castTime, e.g. at 3
        // seconds for a castTime of 5; hasStartedUnstable keeps this to once per activation.
        if (timeSinceActivation >= castTime - (Fix)2.0F && !hasStartedUnstable)
        {
            Aura.StartUnstableAnimation(true);
            hasStartedUnstable = true;
            player.Rumble(Rumble.BuildTension);
        }

        shakeCam.GetTrauma();
        // Shake follows the curve at the fraction of castTime elapsed, e.g. 2.5 of 5 seconds
        // evaluates it at 0.5, and the result is passed to AddMinTrauma every tick.
        shakeCam.AddMinTrauma(cameraShake.Evaluate((float)timeSinceActivation / (float)castTime));
    }

    /// <summary>
    /// Runs per rendered frame rather than per simulation tick: music fades every frame when
    /// enabled, even during time stop, while the entry loop sound is only kept going when time is
    /// not stopped for this player.
    /// </summary>
    private void Update()
    {
        if (affectMusicVolume)
        {
            AudioManager.Get().FadeOutMusicTick(musicFadeStrength);
        }

        if (GameTime.IsTimeStopped() && !player.isProtectedFromTimeStop)
        {
            return;
        }
        AudioManager.Get().PlayOrContinueLoop(soundLoopOnEntry);
    }

    private void Cast()
    {
        // A once-only spell marks the ability uncastable as soon as the cast lands.
        if (onlyCastableOnce)
        {
            ability.isCastable = false;
        }

        if (player.RumbleState == Rumble.BuildTension)
        {
            player.Rumble(Rumble.None);
        }

        AudioManager.Get().Play(soundEffectOnCast);
        if (spell != null)
        {
            // The spell spawns at the player position plus centerOffset times the transform scale;
            // it gets this player's id through IPlayerIdHolder when present, and a BlackHole also
            // gets it as OwnerId.
            GameObject spellObject = FixTransform.InstantiateFixed(spell, fixTrans.position + centerOffset * fixTrans.Scale);
            spellObject.GetComponent<IPlayerIdHolder>()?.SetPlayerId(playerInfo.playerId);
            BlackHole blackhole = spellObject.GetComponent<BlackHole>();

            if (blackhole != null)
            {
                blackhole.OwnerId = playerInfo.playerId;
            }
        }
        Aura.ExitEffect();
        Aura.gameObject.SetActive(false);
        // After the aura's exit effect, the ease-out animation plays and then the parameterless
        // ExitAbility hands control back.
        animator.beginAnimThenDoAction(animData.GetAnimation("easeOutSpellCast"), ExitAbility);
    }
}
