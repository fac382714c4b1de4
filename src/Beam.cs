/*
 * Runs a player's beam ability from entry to exit. OnEnterAbility sets up either a grounded or an
 * airborne variant, plays an enter animation, and then StartBeam switches `state` from enter to
 * loop. Each simulation step, UpdateSim steers `staffDir` toward the aim input, moves the player,
 * and registers the beam with DetPhysics through UpdateBeam. LateUpdateSim places the orb effect
 * and the aiming glow to match. Releasing the ability button, timing out, jumping or landing ends
 * the ability through Stop or ExitAbility, which return control to the owning Ability with an
 * AbilityExitInfo.
 */
using System.Diagnostics.Contracts;
using UnityEngine;
using BoplFixedMath;
using static BoplFixedMath.Fix;


/// <summary>
/// Registered with Updater in Awake, so UpdateSim and LateUpdateSim run on the fixed-point
/// simulation clock, while Update runs each rendered frame and drives only rumble and looping
/// audio.
/// </summary>
public class Beam : MonoUpdatable, IAbilityComponent
{
    /// <summary>
    /// Body animations; the names used in this class are enterFrame1, enter, enterUp, enterAir,
    /// loop, loopUp, loopAir, exit, exitUp and exitAir.
    /// </summary>
    [SerializeField] private AnimationData animData;
    [SerializeField] private AnimationData orbAnimData;
    /// <summary>
    /// Used only for the orb's "whiteEnter" clip when the ability starts in the air; every other
    /// orb clip comes from orbAnimData.
    /// </summary>
    [SerializeField] private AnimationData orbAnimDataAir;
    public SpriteRenderer handRenderer;
    public SpriteAnimator OrbEffectPrefab;
    [SerializeField] private SpriteAnimator sparksAnimator;
    /// <summary>
    /// Aiming preview line shown while `state` is enter. preGlowRen_refl draws the second segment
    /// after RaycastBeam reports a reflection.
    /// </summary>
    [SerializeField] private SpriteRenderer preGlowRen;
    [SerializeField] private SpriteRenderer preGlowRen_refl;
    

    private PlayerInfo playerInfo;
    private Player player;
    private SpriteAnimator animator;
    private SpriteRenderer spriteRen;
    private PlayerBody body;
    private Ability ability;
    private PlayerPhysics physics;
    private ShakableCamera shakeCam;
    private DPhysicsBox hurtbox;
    private PlayerCollision playerCol;
    /// <summary>
    /// Captured once in Awake before any entry changes them, and restored on each grounded entry.
    /// </summary>
    private Vec2 origFixTransOffset;
    private Vec2 origExtents;
    /// <summary>
    /// Moves enter → loop (StartBeam) → exit (Stop). Audio, orb placement, glow handling and input
    /// handling all branch on it.
    /// </summary>
    private BeamState state;
    /// <summary>
    /// Fixed for the whole activation by OnEnterAbility. An airborne beam ends the ability as soon
    /// as it lands, instead of switching to grounded behaviour.
    /// </summary>
    private bool inAir;
    private SpriteAnimator orbEffect;
    private FixTransform orbEFfectPos;
    public BoplFixedMath.Fix shakeDuration;
    public BoplFixedMath.Fix shakeStr;
    public float camShakeStr;
    private OrbAnimation orbAnim;
    private DisableIfNotHeld_deter orbHandle;
    private Color playerColor;
    private InterruptableAudio loadingSound;
    /// <summary>
    /// Decided by SetStartDir on grounded entry and always false in the air. It selects the "Up"
    /// animation variants, the hand base rotation and the orb offsets during enter.
    /// </summary>
    private bool beamAimedUp;
    public BoplFixedMath.Fix upAlignmentUntilUpAnimationIsUsed;
    /// <summary>
    /// Keeps a grounded beam out of the relative-angle band [Pi + minGroundedAngle, 2Pi −
    /// minGroundedAngle], which is the downward half minus a margin near horizontal. For example, a
    /// value of 0.2 would forbid relative angles from about 3.34 to 6.08 radians.
    /// </summary>
    public Fix minGroundedAngle;
    private ShakablePlatform shakablePlatform;
    private StickyRoundedRectangle currentGround;
    public PlayerColors playerColors;
    public BeamColorList playerBeamColors;
    private DetPhysics.BeamColors playerBeamColor;
    /// <summary>
    /// Index returned by DetPhysics.AddBeamBody for this step. It is -1 on entry and whenever the
    /// fire position is under water outside space levels.
    /// </summary>
    private int beamIndex;
    public AnimationCurveFixed exitScaleAnim;
    //the beam position is given by beam origin. beam offset moves the beam forward/back based on the direction
    public BoplFixedMath.Fix beamOffset;
    public Vec2 hurtBoxExtentsAir;
    public Vec2 hurtBoxOffsetAir;
    /// <summary>
    /// World-space unit direction of the beam.
    /// </summary>
    private Vec2 staffDir;
    /// <summary>
    /// When grounded, this is the beam direction in the frame of `body.right`, so the beam turns
    /// along with the platform. In the air it is kept equal to staffDir.
    /// </summary>
    private Vec2 relativeStaffDir;
    public Sprite exitSprite;
    public BoplFixedMath.Fix angularAimSpeed;
    /// <summary>
    /// Multiplies angularAimSpeed, sampled at timeSinceEnter, so the turning speed can change over
    /// the course of the ability.
    /// </summary>
    public AnimationCurveFixed angularAimSpeedAnim01;
    public BoplFixedMath.Fix onExitUpSpeed;
    public BoplFixedMath.Fix maxAngle01;
    private BoplFixedMath.Fix timeSinceBeamStart;
    private BoplFixedMath.Fix timeSinceEnter;
    public float handBaseRotation;
    public float handBaseRotationUp;
    /// <summary>
    /// Set in UpdateSim when the direction changed this step. Update reads it to play the
    /// "beamLoopHP" loop.
    /// </summary>
    private bool beamMovedThisFrame;
    public BoplFixedMath.Fix maxTime;
    public BoplFixedMath.Fix maxTimeAir;
    public AnimationCurve preGlowAnim;
    /// <summary>
    /// A float in seconds, clamped to the duration of preGlowAnim while entering and wound back by
    /// glowEffectExitFadeSpeed during exit. It is the input of preGlowAnim.
    /// </summary>
    private float timeSinceGlowAppeared;
    public float glowEffectExitFadeSpeed;
    public Fix exitScaleTime;


    private Fix timeSinceActivation = 0;
    /// <summary>
    /// One slot, so circleCastRoundedRect can report at most one platform and MovePlayer attaches
    /// to circleHitBuffer[0].
    /// </summary>
    private PhysicsParent[] circleHitBuffer = new PhysicsParent[1];
    /// <summary>
    /// True from entry until OnLeftFirstFrame. While it is true, UpdateSim re-runs InitStartDir
    /// every grounded step, so the start direction follows the aim input during the first animation
    /// frame.
    /// </summary>
    private bool onFirstFrame;

    public override void Init()
    {
    }

    public void OnScaleChanged(Fix scaleMultiplier)
    {
    }


    private void Awake()
    {
        // Registers with the simulation loop; without this, UpdateSim and LateUpdateSim are never
        // called.
        Updater.RegisterUpdatable(this);
        animator = GetComponent<SpriteAnimator>();
        playerCol = GetComponent<PlayerCollision>();
        spriteRen = GetComponent<SpriteRenderer>();
        body = GetComponent<PlayerBody>();
        ability = GetComponent<Ability>();
        physics = GetComponent<PlayerPhysics>();
        shakeCam = FindObjectOfType<ShakableCamera>();
        hurtbox = GetComponent<DPhysicsBox>();
        // Read before any entry overrides the offset or extents, so these hold the grounded
        // defaults.
        origFixTransOffset = GetComponent<FixTransform>().offset;
        origExtents = hurtbox.CalcExtents();
        // Landing and leaving ground are handled through these physics events for the whole
        // lifetime of the component.
        physics.OnAttachedToGround += OnGrounded;
        physics.OnNoLongerGrounded += OnUngrounded;
    }


    private void OnUngrounded(BoplFixedMath.Fix prevRotation)
    {
        // A grounded beam that loses its platform re-expresses the unchanged world direction in
        // the new body frame. Multiplying by the conjugate of body.right rotates backwards: with
        // body.right = (0,1) and staffDir = (0,1), the result is (1,0), straight ahead.
        if (!inAir)
        {
            relativeStaffDir = Vec2.ComplexMul(staffDir, new Vec2(body.right.x, -body.right.y));
            SetFacingDirection(staffDir);
        }
    }


    private void OnGrounded(RaycastInformation raycastInfo)
    {
        // An airborne activation ends on touchdown with justlanded set. A grounded one only
        // re-anchors its relative direction to the new surface.
        if (inAir)
        {
            ExitAbility(new AbilityExitInfo{justlanded = true});
        }
        else
        {
            relativeStaffDir = Vec2.ComplexMul(staffDir, new Vec2(body.right.x, -body.right.y));
            SetFacingDirection(staffDir);
        }
    }

    private Vec2 FirePos()
    {
        // A point 2.8 units along the beam, scaled by the body's scale. At (0,0) with staffDir
        // (1,0) and scale 1, this gives (2.8,0). Both the orb and the beam start here.
        return body.position + staffDir * 2.8 * body.fixtrans.Scale;
    }



    public void OnEnterAbility()
    {
        playerInfo = ability.GetPlayerInfo();
        player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);

        spriteRen.material = playerInfo.playerMaterial;
        handRenderer.material = playerInfo.playerMaterial;
        playerColor = playerInfo.playerMaterial.GetColor("_ShadowColor");
        // Read before SyncPhysicsTo and written back to the body only on the grounded path; the
        // airborne path zeroes it instead.
        var playerSelfImposedVelocity = playerInfo.selfImposedVelocity;
        physics.SyncPhysicsTo(playerInfo);
        hurtbox.UpdatePhysicsPositions();
        animator.enabled = true;
        // -1 means no beam body has been registered yet in this activation.
        beamIndex = -1;
        timeSinceBeamStart = 0;
        timeSinceEnter = 0;
        onFirstFrame = true;

        SetFacingDirection(player.AimVector());
        // Makes the player's own collision ignore the beam carrying this HierarchyNumber, which
        // UpdateBeam passes as the beam id.
        playerCol.IgnoreBeamId(HierarchyNumber);
        timeSinceGlowAppeared = 0f;
        
        currentGround = null;
        state = BeamState.enter;
        // Grounded setup needs both the grounded flag and a ground that still exists. Otherwise
        // the airborne setup runs with the air hurtbox, no hand sprite and zero self-imposed
        // velocity.
        if (playerInfo.isGrounded && playerInfo.currentlyAttachedGround != null && !playerInfo.currentlyAttachedGround.IsDestroyed)
        {
            handRenderer.gameObject.SetActive(true);
            body.selfImposedVelocity = playerSelfImposedVelocity;
            body.fixtrans.offset = origFixTransOffset;
            hurtbox.SetExtents(origExtents);
            inAir = false;
            currentGround = physics.getAttachedGround();
            shakablePlatform = currentGround?.GetComponent<ShakablePlatform>();
            InitStartDir(player.AimVector());
            
            // Only the first frame plays here. Its callback, OnLeftFirstFrame, picks the up or
            // level enter animation once the direction has settled.
            animator.beginAnimThenDoAction(animData.GetAnimation("enterFrame1"), OnLeftFirstFrame);
            
            animator.StartChildAnimations("enter");
        }
        else
        {
            handRenderer.gameObject.SetActive(false);
            body.selfImposedVelocity = Vec2.zero;
            body.fixtrans.offset = hurtBoxOffsetAir;
            hurtbox.SetExtents(hurtBoxExtentsAir);
            inAir = true;
            // Airborne entry has no first-frame step and fires as soon as "enterAir" finishes.
            animator.beginAnimThenDoAction(animData.GetAnimation("enterAir"), StartBeam);
            // With no aim input, an airborne beam points straight down.
            if (player.AimVector() == Vec2.zero)
            {
                staffDir = Vec2.down;
                relativeStaffDir = Vec2.down;
            }
            else
            {
                staffDir = player.AimVector();
                relativeStaffDir = player.AimVector();

            }
            beamAimedUp = false;
        }

        AudioManager.Get().PlayRandomWithPrefix("beamSparks");
        // Kept so ExitAbility can stop this particular charge sound.
        loadingSound = AudioManager.Get().PlayInterruptable("beamCharge" + player.Id);
        preGlowRen_refl.gameObject.SetActive(false);
        preGlowRen.gameObject.SetActive(false);
        
        calcPlayerBeamColor();
        // The sparks object deactivates itself when its animation ends; it is activated and tinted
        // right after the callback is set.
        sparksAnimator.beginAnimThenDoAction(orbAnimData.GetAnimation("sparks"), () => { sparksAnimator.gameObject.SetActive(false); });
        sparksAnimator.gameObject.SetActive(true);
        sparksAnimator.spriteRen.color = playerBeamColor.orange;
        

        // The orb is instantiated only while orbEffect is null. Otherwise the existing object and
        // its cached components are reused and reset by the lines below.
        if (orbEffect == null)
        {
            orbEffect = FixTransform.InstantiateFixed(OrbEffectPrefab, FirePos());
            orbEFfectPos = orbEffect.GetComponent<FixTransform>();
            orbAnim = orbEffect.GetComponent<OrbAnimation>();
            orbHandle = orbEffect.GetComponent<DisableIfNotHeld_deter>();
            orbAnim.hitbox.ManualInit();
        }

        // The orb's hitbox stays off during the enter animation; StartBeam turns it on.
        orbAnim.hitbox.enabled = false;
        orbHandle.HoldThisFrame(this);
        orbAnim.SetColors(playerBeamColor);
        orbAnim.SetScale(hurtbox.Scale);
        orbAnim.SetOwnerId(player.Id);
        orbEffect.gameObject.SetActive(true);
        StartOrbAnimation();
    }

    private void InitStartDir(Vec2 aimVector)
    {
        // A zero aim falls back to the player's facing along body.right.
        if (aimVector == Vec2.zero)
        {
            aimVector = playerInfo.isFacingRight ? body.right : -body.right;
        }

        SetStartDir(aimVector);
    }

    private void SetStartDir(Vec2 aimVector)
    {
        staffDir = aimVector;
        // Converts the aim to an angle in the body's frame by multiplying with the conjugate of
        // body.right.
        Fix beamAngle = Vec2.NormalizedVectorAngle(Vec2.ComplexMul(staffDir, new Vec2(body.right.x, -body.right.y)));
        // Angles outside the forbidden downward band are kept. Angles inside it snap to the band
        // edge on the side the sprite faces: 2Pi − min when localScale.x is at least 0, and Pi +
        // min otherwise.
        if (beamAngle < Fix.Pi + minGroundedAngle || beamAngle > Fix.PiTimes2 - minGroundedAngle)
        {
            staffDir = new Vec2(beamAngle);
        }
        else if (transform.localScale.x >= 0) //angle is right
        {
            staffDir = new Vec2(Fix.PiTimes2 - minGroundedAngle);
        }
        else
        {
            staffDir = new Vec2(Fix.Pi + minGroundedAngle);
        }


        // Rotates the clamped relative direction back into world space, then stores the relative
        // form and decides whether the upward animations apply.
        staffDir = Vec2.ComplexMul(staffDir, body.right);
        relativeStaffDir = Vec2.ComplexMul(staffDir, new Vec2(body.right.x, -body.right.y));
        beamAimedUp = Vec2.Dot(relativeStaffDir, Vec2.up) > upAlignmentUntilUpAnimationIsUsed;
    }


    private void OnLeftFirstFrame()
    {
        if (beamAimedUp)
        {
            animator.beginAnimThenDoAction(animData.GetAnimation("enterUp"), StartBeam);
            animator.StartChildAnimations("enter");
        }
        else
        {
            animator.beginAnimThenDoAction(animData.GetAnimation("enter"), StartBeam);
            animator.StartChildAnimations("enter");
        }

        // The aim may have changed during the first frame, so facing is updated again.
        // UpdateSim(0) then applies direction, hand and orb state without advancing any timers.
        SetFacingDirection(player.AimVector());
        UpdateSim(0);
        onFirstFrame = false;
    }


    private void SetFacingDirection(Vec2 aimVector)
    {
        if (aimVector == Vec2.zero)
        {
            aimVector = playerInfo.isFacingRight ? body.right : -body.right;
        }

        // The sprite is flipped by the sign of the dot product with body.right; a dot of exactly 0
        // counts as facing left.
        if (Vec2.Dot(aimVector, body.right) > 0)
        {
            transform.localScale = new Vector3(1f, transform.localScale.y, transform.localScale.z);
        }
        else
        {
            transform.localScale = new Vector3(-1f, transform.localScale.y, transform.localScale.z);
        }
    }

    private void StartBeam()
    {
        AudioManager.Get().Play("beamFire");
        orbAnim.hitbox.enabled = true;
        // Both grounded and airborne beams use the air hurtbox offset once firing starts.
        body.fixtrans.offset = hurtBoxOffsetAir;
        
        timeSinceBeamStart = 0;
        state = BeamState.loop;
        if (!inAir)
        {
            if (Vec2.Dot(staffDir, body.right) > 0)
            {
                transform.localScale =
                    new Vector3(1f, transform.localScale.y, transform.localScale.z);
            }
            else
            {
                transform.localScale =
                    new Vector3(-1f, transform.localScale.y, transform.localScale.z);
            }
        }

        if (inAir)
        {
            animator.beginAnimation(animData.GetAnimation("loopAir"));
        }
        else
        {
            if (beamAimedUp)
            {
                // On grounded beams, staffDir here is only body.right times the facing sign. The
                // next UpdateSim overwrites it from relativeStaffDir, which this line leaves
                // unchanged.
                staffDir = body.right * (playerInfo.isFacingRight ? Fix.One : -Fix.One);
                animator.beginAnimation(animData.GetAnimation("loopUp"));
                animator.StartChildAnimations("loopUp");
            }
            else
            {
                staffDir = body.right * (playerInfo.isFacingRight ? Fix.One : -Fix.One);
                animator.beginAnimation(animData.GetAnimation("loop"));
                animator.StartChildAnimations("loop");
            }
        }
    }

    private void StartOrbAnimation()
    {
        orbEffect.StartChildAnimations("Enter");
        // The enter clip plays once and then hands over to the looping "white" clip.
        orbEffect.beginAnimThenDoAction(inAir ? orbAnimDataAir.GetAnimation("whiteEnter") : orbAnimData.GetAnimation("whiteEnter"), ContinueOrbAnim);
    }

    private void ContinueOrbAnim()
    {
        orbEffect.StartChildAnimations("");
        orbEffect.beginAnimation(orbAnimData.GetAnimation("white"));
    }

    private void StopOrbAnim()
    {
        // Returns early when the orb or its hitbox has already been destroyed, so a jump that
        // exits after Stop, or a repeated call, does nothing here.
        if (orbAnim == null || orbAnim.hitbox == null || orbAnim.hitbox.IsDestroyed) return;
        
        orbAnim.hitbox.enabled = false;
        if (beamAimedUp)
        {
            orbEffect.StartChildAnimations("Exit");
        }
        else
        {
            orbEffect.StartChildAnimations("Exit");
        }

        // After the exit clip finishes, the orb object is destroyed, but only if its hitbox has
        // not been destroyed in the meantime.
        orbEffect.beginAnimThenDoAction(orbAnimData.GetAnimation("whiteExit"),
            () =>
            {
                if(orbAnim.hitbox != null && !orbAnim.hitbox.IsDestroyed)
                    Updater.DestroyFix(orbEffect.gameObject);
            });
    }
    
    private void calcPlayerBeamColor()
    {
        const int neutralColorsIndex = 7; 
        int index = neutralColorsIndex;
        // Finds the palette entry whose shadow colour equals the player's. A later match
        // overwrites an earlier one, and with no match the neutral index 7 is used.
        for (int i = 0; i < playerColors.playerColors.Length; i++)
        {
            if (playerColors.playerColors[i].playerMaterial.GetColor("_ShadowColor") == playerColor)
            {
                index = i;
            }
        }

        playerBeamColor = playerBeamColors[index];
        
        // A black red channel is replaced with dark grey for the preview glow.
        if (playerBeamColor.red == Color.black)
        {
            preGlowRen_refl.color = new Color(0.2f, 0.2f, 0.2f, 1);
            preGlowRen.color = new Color(0.2f, 0.2f, 0.2f, 1);
        }
        else
        {
            preGlowRen_refl.color = playerBeamColor.red;
            preGlowRen.color = playerBeamColor.red;
        }
    }
    


    private void UpdateBeam(Fix simDeltaTime)
    {
        Vec2 pos = FirePos();
        Fix scaleFactorDueToAnimation = Fix.One;
        Fix maxTimeTempGlobalVariableFix = inAir ? maxTimeAir : maxTime;
        // During the last exitScaleTime of the loop, the beam scale follows exitScaleAnim. For
        // example, with maxTime 3, exitScaleTime 0.5 and timeSinceBeamStart 2.8, the curve input
        // is (0.5 − 0.2) / 0.5 = 0.6.
        if (timeSinceBeamStart + exitScaleTime > maxTimeTempGlobalVariableFix && state == BeamState.loop)
        {
            if (timeSinceBeamStart + exitScaleTime > maxTimeTempGlobalVariableFix)
            {
                
                Fix scaleAnimationInputTime = (exitScaleTime - (maxTimeTempGlobalVariableFix - timeSinceBeamStart)) / exitScaleTime;
                scaleFactorDueToAnimation = exitScaleAnim.Evaluate(scaleAnimationInputTime);
            }
        }
        // No beam body is submitted when the fire point is below water height, except on space
        // levels.
        if (pos.y >= Constants.WATER_HEIGHT || Constants.leveltype == LevelType.space)
        {
            // Called every loop step, with beamOffset pushing the origin along the beam.
            // timePassed uses the time before this step's increment.
            beamIndex = DetPhysics.Get().AddBeamBody(new DetPhysics.BeamBody
            {
                position = pos + staffDir * beamOffset,
                direction = staffDir,
                scale = body.fixtrans.Scale *  scaleFactorDueToAnimation,
                colors = playerBeamColor,
                timePassed = timeSinceBeamStart,
                id = HierarchyNumber,
                ownerId = player.Id,
                ground = currentGround,
            });
        }
        else
        {
            beamIndex = -1;
        }

        timeSinceBeamStart += simDeltaTime;
    }



    void Update()
    {
        // The controller rumbles for every rendered frame of the enter state, unless time is
        // stopped for this player.
        if (state == BeamState.enter && !GameTime.IsTimeStoppedFor(player.Id))
        {
            player.Rumble(Rumble.Big);
        }
        // Plays the big loop when DetPhysics marks this beam as a child, maybe-child or
        // parent-and-child.
        if (beamIndex > 0)
        {
            DetPhysics.BeamRole role = DetPhysics.Get().beamRoles[beamIndex];
            if (role == DetPhysics.BeamRole.Child || role == DetPhysics.BeamRole.MaybeChild ||
                role == DetPhysics.BeamRole.ParentAndChild)
            {
                if (state == BeamState.loop)
                {
                    AudioManager.Get().PlayOrContinueLoop("beamLoopBig");
                }
            }
        }

        if (state == BeamState.loop)
        {
            AudioManager.Get().PlayOrContinueLoop("beamLoop");
        }

        if (state == BeamState.loop && beamMovedThisFrame)
        {
            AudioManager.Get().PlayOrContinueLoop("beamLoopHP");
        }
    }

    private void OnDrawGizmos()
    {
        // Editor-only drawing: a red rectangle for the air hurtbox extents and a green sphere 4
        // units along staffDir.
        Vector3 pos = transform.position + (Vector3) hurtBoxOffsetAir;
        Vector3 right = transform.right * (float) hurtBoxExtentsAir.x;
        Vector3 up = transform.up * (float) hurtBoxExtentsAir.y;

        Vector3 topLeft = pos + right + up;
        Vector3 topRight = pos + right - up;
        Vector3 botLeft = pos - right + up;
        Vector3 botRight = pos - right - up;
        Gizmos.color = Color.red;
        Gizmos.DrawLine(topLeft, topRight);
        Gizmos.DrawLine(topRight, botRight);
        Gizmos.DrawLine(botRight, botLeft);
        Gizmos.DrawLine(botLeft, topLeft);

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position + 4 * (Vector3) staffDir, 0.5f);
    }

    public void ExitAbility(AbilityExitInfo exitInfo)
    {
        // Every exit adds onExitUpSpeed upward before the velocity is copied into exitInfo.
        body.selfImposedVelocity += Vec2.up * onExitUpSpeed;
        // Stops the source only if its play count still matches the one recorded for loadingSound,
        // so a source since reused for another sound keeps playing.
        if (loadingSound.timesPlayed == AudioManager.Get().TimesSoundsPlayed(loadingSound))
        {
            loadingSound.source.Stop();
        }
        body.rotation = Fix.Zero;
        exitInfo.groundedSpeed = physics.groundedSpeed;
        exitInfo.isGrounded = physics.IsGrounded();
        exitInfo.position = body.position;
        exitInfo.isFacingRight = playerInfo.isFacingRight;
        exitInfo.selfImposedVelocity = body.selfImposedVelocity;
        exitInfo.externalVelocity = body.externalVelocity;
        exitInfo.currentlyAttachedGround = physics.getAttachedGround();
        // Only airborne exits pass exitSprite on; grounded exits pass null.
        if (inAir)
        {
            exitInfo.lastSprite = exitSprite;
        }
        else
        {
            exitInfo.lastSprite = null;
        }

        // The platform-local position is set only when grounded.
        if (exitInfo.isGrounded)
        {
            exitInfo.groundedLocalPosition = physics.LocalPlatformPos;
        }

        exitInfo.radius = physics.radius;
        ability.ExitAbility(exitInfo);
    }


    /// <summary>
    /// Parameterless overload so it can be used as the completion callback of the exit animations
    /// in Stop.
    /// </summary>
    private void ExitAbility()
    {
        ExitAbility(new AbilityExitInfo());
    }
    
    


    private void MovePlayer(Fix deltaTime)
    {
        
        Vec2 moveInputDir = Vec2.zero;
        // Movement input is used only by grounded activations during exit; otherwise movement runs
        // with zero input.
        if (!inAir && state == BeamState.exit)
        {
            moveInputDir = player.InputVector();
        }

        // Airborne and not yet grounded: air physics with zero input, a velocity raycast and then
        // a circle cast. Either one detecting ground attaches the player and ends the ability with
        // full landing data.
        if (!physics.IsGrounded() && inAir)
        {
            physics.AirealMovement(0, deltaTime);
            bool hit = physics.VelocityBasedRaycasts(true, deltaTime);
            
            if (DetPhysics.Get().circleCastRoundedRect(body.position, physics.radius, ref circleHitBuffer) > 0)
            {
                hit = true;
                physics.AttachToGround(circleHitBuffer[0].fixTrans.GetComponent<StickyRoundedRectangle>(), body.position);
            }

            if (hit)
            {
                body.rotation = 0;
                AbilityExitInfo exitInfo = new AbilityExitInfo()
                {
                    justlanded = true,
                    groundedSpeed = physics.groundedSpeed,
                    isGrounded = physics.IsGrounded(),
                    position = body.position,
                    externalVelocity = body.externalVelocity,
                    selfImposedVelocity = body.selfImposedVelocity,
                    currentlyAttachedGround = physics.getAttachedGround(),
                    lastSprite = spriteRen.sprite,
                    groundedLocalPosition = physics.LocalPlatformPos,
                    radius = physics.radius
                };
                ExitAbility(exitInfo);
            }
            return;
        }
        else
        {
            // A grounded activation that is no longer on ground falls under gravity while still
            // moving. Every other case only calls Move and returns.
            if (!inAir && !physics.IsGrounded())
            {
                physics.AddGravityFactor();
                physics.Move(moveInputDir, deltaTime, true);
            }
            else
            {
                physics.Move(moveInputDir, deltaTime, true);
                return;
            }
            
        }
    }

    
    private void UpdateGlowEffect(SpriteRenderer ren, Vector2 pos, Vector2 dir, float length)
    {
        ren.transform.position = pos;
        ren.transform.right = dir;
        Vector3 localscale = ren.transform.localScale;
        // Dividing by the parent's x scale cancels the ±1 facing flip, so the glow keeps its world
        // direction and length.
        localscale.x = length / transform.localScale.x;
        ren.transform.localScale = localscale;
        // The noise frequency follows preGlowAnim, which LateUpdateSim drives forward during enter
        // and backward during exit.
        float fx = preGlowAnim.Evaluate(timeSinceGlowAppeared);

        ren.material.SetFloat("_Scale", length);
        ren.material.SetFloat("_NoiseFreq", fx);
    }




    private void UpdateGlowEffects()
    {
        Vec2 pos = FirePos();
        if (pos.y >= Constants.WATER_HEIGHT || Constants.leveltype == LevelType.space)
        {
            Vec2 raycastPos = pos + staffDir * beamOffset;
            Vec2 raycastDir = staffDir;

            // `length` is the distance to the first hit. When a reflection is reported,
            // `lengthLeft` is the distance remaining for the reflected segment.
            bool hitRefl = DetPhysics.Get().RaycastBeam(raycastPos, raycastDir, out Fix length, out Fix lengthLeft);
            
            UpdateGlowEffect(preGlowRen, raycastPos, raycastDir, length);

            if (hitRefl)
            {
                Vec2 moveToUpdatePos = raycastPos + raycastDir * length;
                // The reflected segment keeps the x direction and negates y, starting where the
                // first segment ends.
                Vec2 move = raycastDir;
                move.y = -move.y;
                UpdateGlowEffect(preGlowRen_refl, moveToUpdatePos, move, lengthLeft);
                // Once shown, the reflected glow stays active until the loop state hides it.
                if (!preGlowRen_refl.gameObject.activeSelf)
                {
                    preGlowRen_refl.gameObject.SetActive(true);
                }
            }
            
        }
        
    }

    public override void LateUpdateSim(Fix SimDeltaTime)
    {
        if (orbEffect != null && !orbEffect.IsDestroyed)
        {

            
            // The orb follows FirePos during loop. During enter, it follows fixed offsets that
            // depend on how many animation sprites have passed, in the body's frame with x
            // mirrored by facing.
            if (inAir)
            {
                if (state == BeamState.loop)
                {
                    orbEFfectPos.position = FirePos();
                }
                else if (state == BeamState.enter && animator.getNumberOfPassedSprites() >= 10)
                {
                    orbEFfectPos.position = body.position + staffDir * 3.1 * body.fixtrans.Scale;
                }
                else if (state == BeamState.enter && animator.getNumberOfPassedSprites() >= 9)
                {
                    Vec2 offsetLocal = new Vec2(0.1, -2);
                    orbEFfectPos.position = body.position + Vec2.ComplexMul(body.right,
                                                              new Vec2(offsetLocal.x * (transform.localScale.x < 0 ? -Fix.One : (Fix)1), offsetLocal.y))
                                                          * hurtbox.Scale;
                }
                else if (state == BeamState.enter && animator.getNumberOfPassedSprites() >= 8)
                {
                    Vec2 offsetLocal = new Vec2(0.1, -2.3);
                    orbEFfectPos.position = body.position + Vec2.ComplexMul(body.right,
                                                                new Vec2(offsetLocal.x * (transform.localScale.x < 0 ? -Fix.One : (Fix)1), offsetLocal.y))
                                                            * hurtbox.Scale;
                }
                else if (state == BeamState.enter)
                {
                    orbEFfectPos.position = FirePos();
                }
            }
            else if (beamAimedUp)
            {
                if (state == BeamState.loop)
                {
                    orbEFfectPos.position = FirePos();
                }
                else if (state == BeamState.enter && animator.getNumberOfPassedSprites() >= 8)
                {
                    orbEFfectPos.position =
                                  body.position + Vec2.ComplexMul(body.right, new Vec2(0.9 * (transform.localScale.x < 0 ? -Fix.One : (Fix)1), 0.6)) * hurtbox.Scale;
                }
                else if (state == BeamState.enter && animator.getNumberOfPassedSprites() >= 7)
                {
                    orbEFfectPos.position =
                        body.position + Vec2.ComplexMul(body.right, new Vec2(1.28 * (transform.localScale.x < 0 ? -Fix.One : (Fix)1), 0.4)) * hurtbox.Scale;
                }
                else if (state == BeamState.enter)
                {
                    orbEFfectPos.position = body.position + Vec2.ComplexMul(body.right,
                                                                new Vec2(2 * (transform.localScale.x < 0 ? -Fix.One : (Fix)1), -0.05)) * hurtbox.Scale;
                }
            }
            else
            {
                if (state == BeamState.loop)
                {
                    orbEFfectPos.position = FirePos();
                }
                else if (state == BeamState.enter && animator.getNumberOfPassedSprites() >= 7)
                {
                    orbEFfectPos.position =
                        body.position + Vec2.ComplexMul(body.right, new Vec2(1.28 * (transform.localScale.x < 0 ? -Fix.One : (Fix)1), 0.26)) * hurtbox.Scale;
                }
                else if (state == BeamState.enter)
                {
                    orbEFfectPos.position = body.position + Vec2.ComplexMul(body.right,
                        new Vec2(2 * (transform.localScale.x < 0 ? -Fix.One : (Fix)1), -0.05)) * hurtbox.Scale;
                }
            }
            
            if (state == BeamState.enter)
            {
                // Game-time scaled delta for this player, clamped so the curve never samples past
                // its end.
                timeSinceGlowAppeared += (float)GameTime.FixedDeltaTime(player.Id, SimDeltaTime);
                timeSinceGlowAppeared = Mathf.Min(timeSinceGlowAppeared, Tools.Duration(preGlowAnim));
                if (!preGlowRen.gameObject.activeSelf)
                {
                    preGlowRen.gameObject.SetActive(true);
                }

                UpdateGlowEffects();
            }
            else if (state == BeamState.loop)
            {
                if (preGlowRen.gameObject.activeSelf)
                {
                    preGlowRen.gameObject.SetActive(false);
                }
                if (preGlowRen_refl.gameObject.activeSelf)
                {
                    preGlowRen_refl.gameObject.SetActive(false);
                }
            }
            else if(state == BeamState.exit)
            {
                if (preGlowRen.gameObject.activeSelf)
                {
                    // On exit the glow runs the curve backwards at glowEffectExitFadeSpeed, but
                    // only while the preview is still visible.
                    timeSinceGlowAppeared -= (float)GameTime.FixedDeltaTime(player.Id, SimDeltaTime) * glowEffectExitFadeSpeed;
                    UpdateGlowEffects();
                }
            }

            // Matches the orb's size and up axis to the player after its position is set.
            orbEFfectPos.transform.localScale = new Vector3((float)body.fixtrans.Scale, (float)body.fixtrans.Scale, 1f);
            orbEFfectPos.transform.up = transform.up;
        }
    }

    public override void UpdateSim(Fix SimDeltaTime)
    {
        // Scale and holding run before the time-stop return, so the orb keeps being held and
        // scaled while time is stopped.
        orbAnim.SetScale(hurtbox.Scale);
        
        if (orbHandle != null && !orbHandle.IsDestroyed)
        {
            orbHandle.HoldThisFrame(this);
        }
        
        if (GameTime.IsTimeStopped() && !player.isProtectedFromTimeStop)
        {
            return;
        }

        beamMovedThisFrame = false;
        // Sampled before timeSinceEnter advances, so the first step uses the curve at 0.
        Fix angularAimSpeed = this.angularAimSpeed * angularAimSpeedAnim01.Evaluate(timeSinceEnter);

        timeSinceEnter += SimDeltaTime;
        
        var aim = player.AimVector();
        // In the air, the beam turns directly toward the world-space aim by at most the angular
        // speed each step.
        if (inAir && player.AimVector() != Vec2.zero)
        {
            Vec2 newStaffDir = Vec2.ApproachNormalizedVector(staffDir, aim, angularAimSpeed);
            if (newStaffDir != staffDir)
                beamMovedThisFrame = true;
            relativeStaffDir = newStaffDir;
            staffDir = newStaffDir;
        }

        if (!inAir && player.AimVector() != Vec2.zero)
        {
            if (onFirstFrame)
            {
                InitStartDir(player.AimVector());
            }

            // Grounded aiming happens in the body frame. A step that would land inside the
            // forbidden downward band is discarded, so the beam stops at its last allowed
            // direction.
            var invRotation = new Vec2(body.right.x, -body.right.y);
            var relativeAim = Vec2.ComplexMul(player.AimVector(), invRotation);
            Vec2 newRelativeStaffDir = Vec2.ApproachNormalizedVector(relativeStaffDir, relativeAim, angularAimSpeed);
            var newRelativeAngle = Vec2.NormalizedVectorAngle(newRelativeStaffDir);
            if (newRelativeAngle >= Fix.Pi + minGroundedAngle && newRelativeAngle <= Fix.PiTimes2 - minGroundedAngle)
            {
                newRelativeStaffDir = relativeStaffDir;
            }

            if (newRelativeStaffDir != relativeStaffDir)
                beamMovedThisFrame = true;
            relativeStaffDir = newRelativeStaffDir;
        }

        if (!inAir)
        {
            // Rebuilds the world direction from the relative one each step, so the beam follows
            // the platform's rotation.
            staffDir = Vec2.ComplexMul(body.right, relativeStaffDir);
        }


        if (inAir)
        {
            if (staffDir.y > 1 || staffDir.y < -1)
            {
                body.up = Vec2.up;
            }
            else
            {
                // In the air, the body's up axis points opposite the beam.
                body.up = -staffDir;
            }
        }
        else if (beamAimedUp)
        {
            // The hand's right axis follows the beam, mirrored for a flipped sprite, and is then
            // offset by the base rotation for the current pose.
            handRenderer.transform.right = (Vector2) staffDir * (transform.localScale.x < 0 ? -1 : 1);
            handRenderer.transform.Rotate(new Vector3(0f, 0f, -handBaseRotationUp));
        }
        else
        {
            handRenderer.transform.right = (Vector2) staffDir * (transform.localScale.x < 0 ? -1 : 1);
            handRenderer.transform.Rotate(new Vector3(0f, 0f, -handBaseRotation));
        }


        // While entering, the grounded platform and the camera are shaken every step.
        if (state == BeamState.enter)
        {
            if (!inAir)
            {
                shakablePlatform?.AddShake(shakeDuration, shakeStr);
            }

            shakeCam.AddMinTrauma(camShakeStr);
        }

        
        // Releasing the ability button during enter or loop starts the exit. MovePlayer and the
        // timeout check below still run in this step, now with state set to exit.
        if ((state == BeamState.enter || state == BeamState.loop) && !player.AbilityButtonIsDown(playerInfo.AbilityButtonUsedIndex012))
        {
            Stop();
        }
        MovePlayer(SimDeltaTime);
        

        switch (state)
        {
            case BeamState.loop:
                UpdateBeam(SimDeltaTime);
                // Jumping during loop or exit ends the ability at once, passing enterJump on, and
                // skips the rest of the step.
                if (player.jumpButton_PressedThisFrame())
                {
                    StopOrbAnim();
                    ExitAbility(new AbilityExitInfo { enterJump = true });
                    return;
                }
                break;
            case BeamState.exit:
                if (player.jumpButton_PressedThisFrame())
                {
                    StopOrbAnim();
                    ExitAbility(new AbilityExitInfo { enterJump = true });
                    return;
                }
                break;
        }

        Fix maxTimeTempGlobalVariableFix = inAir ? maxTimeAir : maxTime;
        // In loop, the beam stops once timeSinceBeamStart exceeds maxTime, or maxTimeAir when
        // airborne.
        if (timeSinceBeamStart + exitScaleTime > maxTimeTempGlobalVariableFix && state == BeamState.loop && timeSinceBeamStart > maxTimeTempGlobalVariableFix)
        {
            Stop();
        }
    }


    private void Stop()
    {
        // The orb exits at once while the body plays its exit animation. The ability ends only
        // when that animation finishes and calls ExitAbility.
        StopOrbAnim();
        state = BeamState.exit;
        if (inAir)
        {
            animator.beginAnimThenDoAction(animData.GetAnimation("exitAir"), ExitAbility);
        }
        else
        {
            if (beamAimedUp)
            {
                animator.beginAnimThenDoAction(animData.GetAnimation("exitUp"), ExitAbility);
                animator.StartChildAnimations("exitUp");
            }
            else
            {
                animator.beginAnimThenDoAction(animData.GetAnimation("exit"), ExitAbility);
                animator.StartChildAnimations("exit");
            }
        }
    }
}
