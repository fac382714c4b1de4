/*
 * Runs a bow form: the player plays a transform animation, then a load animation, aims with the
 * aim input, and releases the ability button to shoot one arrow. UpdateSim calls OldUpdate to read
 * aim and release, advances loadingFrame from the animator, and handles gravity, grounding and
 * speed caps on PlayerBody and PlayerPhysics. Fire stops the loading sound, calls Shoot to spawn
 * an arrow whose speed grows with loadingFrame, applies knockback, and plays a fire animation
 * whose end calls ExitAbility. Landing after firing ends the ability sooner, and arrows are kept
 * in a RingBuffer sized by maxNumberOfArrows.
 */
using UnityEngine;
using BoplFixedMath;

[RequireComponent(typeof(Ability))]
public class BowTransform : MonoUpdatable, IAbilityComponent
{
    public Fix RotationSpeed;
    public Vec2 FirepointOffset;
    public int KnockBack;
    public AnimationData animData;
    public Fix airealControlBlend = 0.5.ToFix();

    private PlayerInfo playerInfo;
    private Player player;
    private bool hasFired = false;

    private SpriteAnimator animator;
    private SpriteRenderer spriteRen;
    private PlayerBody body;
    private Ability ability;
    private PlayerPhysics physics;
    private DPhysicsBox hurtbox;

    private bool isLoading, releasedButton;
    /// <summary>
    /// Charge level from 0 to 4, taken from passed sprites of the load animation; Shoot multiplies
    /// arrow speed by loadingFrame + 1.
    /// </summary>
    private int loadingFrame;
    private InterruptableAudio loadingSound;

    /// <summary>
    /// Aim direction; it starts as up and is replaced by the player's up vector on entry.
    /// </summary>
    private Vec2 inputVector = new Vec2(0.ToFix(), 1.ToFix());

    [SerializeField] private BoplBody Arrow;
    [SerializeField] private Fix ArrowSpeed = 1.ToFix();

    [SerializeField] private int maxNumberOfArrows = 20;

    [SerializeField] private Fix TimeBeforeArrowsHurtOwner = 0.3f.ToFix();

    /// <summary>
    /// Created in Awake, so the inspector value of maxNumberOfArrows sets its capacity.
    /// </summary>
    private RingBuffer<BoplBody> Arrows;

    /// <summary>
    /// Caps the player's self-imposed speed while aiming, before the shot.
    /// </summary>
    public Fix maxSlowMoSpeed = 9.ToFix();
    
    public override void Init()
    {
    }

    public void OnScaleChanged(Fix scaleMultiplier)
    {

    }

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        animator = GetComponent<SpriteAnimator>();
        spriteRen = GetComponent<SpriteRenderer>();
        body = GetComponent<PlayerBody>();
        ability = GetComponent<Ability>();
        physics = GetComponent<PlayerPhysics>();
        hurtbox = GetComponent<DPhysicsBox>();
        Arrows = new RingBuffer<BoplBody>(maxNumberOfArrows, true);
    }

    public void OnEnterAbility()
    {
        playerInfo = ability.GetPlayerInfo();
        player = (PlayerHandler.Get().GetPlayer(playerInfo.playerId));

        spriteRen.material = playerInfo.playerMaterial;
        physics.SyncPhysicsTo(playerInfo);
        hurtbox.UpdatePhysicsPositions();
        isLoading = false;
        loadingFrame = 0;
        body.rotation = 0.ToFix();
        body.externalVelocity = Vec2.zero;
        // Loading runs as the callback once the transform animation ends.
        animator.beginAnimThenDoAction(animData.GetAnimation("transform"), Loading);

        // In the air, the player nearly hovers while aiming: gravity drops to 0.03 and both
        // velocities to a tenth.
        if (!playerInfo.isGrounded)
        {
            physics.gravity_modifier = 0.03f.ToFix();
            body.selfImposedVelocity = playerInfo.selfImposedVelocity * 0.1f.ToFix();
            body.externalVelocity = playerInfo.externalVelocity * 0.1f.ToFix();
        }
        inputVector = playerInfo.upVector;
        releasedButton = false;
        hasFired = false;
        body.rotation = Fix.Zero;
    }

    private void Loading()
    {
        isLoading = true;
        loadingSound = AudioManager.Get().PlayInterruptable("arrowLoad");
        animator.beginAnimThenPlayAnim(animData.GetAnimation("load"), animData.GetAnimation("loop"), FinishedLoading);
    }

    private void FinishedLoading()
    {
        // Fixing the value at 4 stops UpdateSim from overwriting it, since that only happens below
        // 4.
        loadingFrame = 4;
    }

    public void ExitAbility(AbilityExitInfo exitInfo)
    {
        body.rotation = 0.ToFix();
        physics.UnGround(true);
        exitInfo.groundedSpeed = physics.groundedSpeed;
        exitInfo.isGrounded = physics.IsGrounded();
        exitInfo.isFacingRight = inputVector.x >= 0;
        exitInfo.position = body.position;
        exitInfo.externalVelocity = body.externalVelocity;
        exitInfo.selfImposedVelocity = body.selfImposedVelocity;
        exitInfo.currentlyAttachedGround = physics.getAttachedGround();
        exitInfo.lastSprite = spriteRen.sprite;
        exitInfo.radius = physics.radius;
        ability.ExitAbility(exitInfo);
    }

    /// <summary>
    /// Parameterless form used as the callback for the fire animations.
    /// </summary>
    void ExitAbility()
    {
        ExitAbility(new AbilityExitInfo());
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere((Vector2)CurrentFirePoint(), 0.3f);
    }

    Vec2 CurrentFirePoint()
    {
        // Scaled fire point used only for the gizmo and the debug ray.
        return body.position + FirepointOffset.y * body.up * body.fixtrans.Scale + FirepointOffset.x * body.right * body.fixtrans.Scale;
    }

    private void Fire(Vec2 inputVector)
    {
        // Stops the source only while the handle's timesPlayed still equals the count AudioManager
        // reports for it.
        if (isLoading && loadingSound.timesPlayed == AudioManager.Get().TimesSoundsPlayed(loadingSound))
        {
            loadingSound.source.Stop();
        }
        isLoading = false;
        hasFired = true;

        inputVector = Vec2.Normalized(inputVector);
        Shoot(inputVector);
        AudioManager.Get().Play("arrowShoot");
        // Normal gravity returns once the arrow is away.
        physics.gravity_modifier = 1.ToFix();

        if (physics.IsGrounded())
        {
            animator.beginAnimThenDoAction(animData.GetAnimation("fireGround"), ExitAbility);
            // Grounded knockback sets velocity to the negated ground normal times KnockBack before
            // leaving the ground; in the air it points opposite the aim.
            body.selfImposedVelocity = -physics.getAttachedGround().currentNormal(body) * KnockBack.ToFix();
            physics.UnGround(false, true);
        }
        else
        {
            animator.beginAnimThenDoAction(animData.GetAnimation("fireAir"), ExitAbility);
            body.selfImposedVelocity = -inputVector * KnockBack.ToFix();
        }
    }

    private void Shoot(Vec2 dir)
    {

        Vec2 ArrowPos = body.position + FirepointOffset.x * body.right + FirepointOffset.y * body.up;
        var arrow = FixTransform.InstantiateFixed(Arrow, ArrowPos, body.rotation);
        arrow.Scale = body.fixtrans.Scale;
        // Applies half the scale difference: scale 2 gives 1.5, and scale 0.5 gives 0.75.
        Fix scaleChangeEffect = (Fix.One + (body.fixtrans.Scale - Fix.One) / 2.ToFix());

        Arrows.Add(arrow);
        arrow.GetComponent<IPlayerIdHolder>().SetPlayerId(playerInfo.playerId);
        arrow.GetComponent<SpriteRenderer>().material = playerInfo.playerMaterial;
        // With loadingFrame 4, ArrowSpeed 1 and scale 1, the arrow leaves at 5 along dir, plus the
        // shooter's own velocity.
        arrow.StartVelocity = dir * (loadingFrame.ToFix() + Fix.One) * ArrowSpeed * scaleChangeEffect + body.selfImposedVelocity;
        // The owner-hit delay shrinks as start speed grows; 0.3 at speed 5 gives 0.06.
        arrow.GetComponent<Projectile>().DelayedEnableHurtOwner((TimeBeforeArrowsHurtOwner * scaleChangeEffect) / Vec2.Magnitude(arrow.StartVelocity));
        arrow.rotation = body.rotation;
        hasFired = true;
    }

    private void OldUpdate()
    {
        Vec2 aimVec = player.AimVector();
        // Aim follows the stick only outside the dead zone and only until the button is released,
        // so the release direction is kept.
        if (Vec2.Magnitude(aimVec) > Constants.DEADZONE && !releasedButton)
        {
            inputVector = Vec2.Normalized(aimVec);
        }
        if (!player.AbilityButtonIsDown(playerInfo.AbilityButtonUsedIndex012) && !hasFired)
        {
            releasedButton = true;
        }

        if (releasedButton && !hasFired)
        {

            // After release, fires once loading has reached any frame, or once more than two
            // sprites of the current animation have passed.
            if (loadingFrame > 0 || animator.getNumberOfPassedSprites() > 2)
            {
                Fire(inputVector);
            }
        }
        Debug.DrawRay((Vector2)CurrentFirePoint(), (Vector2)Vec2.Normalized(inputVector) * 20f);
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        OldUpdate();
        if (isLoading)
        {
            if (loadingFrame < 4)
                loadingFrame = animator.getNumberOfPassedSprites();
        }
        if (physics.IsGrounded())
        {
            // Any self-imposed motion, or ground that is gone or disabled, drops the player into
            // low-gravity air.
            if (Vec2.SqrMagnitude(body.selfImposedVelocity) > 0.000001f.ToFix() || physics.getAttachedGround() == null || !physics.getAttachedGround().isActiveAndEnabled)
            {
                physics.gravity_modifier = 0.03f.ToFix();
                physics.UnGround(false, true);
            }
        }

        if (!physics.IsGrounded())
        {
            physics.AddGravityFactor();
            if (physics.VelocityBasedRaycasts(true, simDeltaTime))
            {
                // Landing after the shot ends the ability at once, with justlanded and the ground
                // data filled in.
                if (hasFired)
                {
                    AbilityExitInfo exitinfo = new AbilityExitInfo();
                    body.rotation = Fix.Zero;
                    exitinfo.justlanded = true;
                    exitinfo.groundedSpeed = physics.groundedSpeed;
                    exitinfo.isGrounded = physics.IsGrounded();
                    exitinfo.isFacingRight = inputVector.x >= 0;
                    exitinfo.position = body.position;
                    exitinfo.selfImposedVelocity = body.selfImposedVelocity;
                    exitinfo.externalVelocity = body.externalVelocity;
                    exitinfo.currentlyAttachedGround = physics.getAttachedGround();
                    exitinfo.lastSprite = spriteRen.sprite;
                    exitinfo.groundedLocalPosition = physics.LocalPlatformPos;
                    exitinfo.radius = physics.radius;
                    ability.ExitAbility(exitinfo);
                }
            }
        }

        if (physics.IsGrounded())
        {
            physics.Move(Vec2.zero, simDeltaTime, true);
        }
        if (!hasFired)
        {
            body.up = inputVector;
            // Before the shot, the body faces the aim and speed is held under maxSlowMoSpeed.
            if (Vec2.Magnitude(body.selfImposedVelocity) > maxSlowMoSpeed)
            {
                body.selfImposedVelocity = Vec2.Normalized(body.selfImposedVelocity) * maxSlowMoSpeed;
            }
        }
        else
        {
            Vec2 prev = body.selfImposedVelocity;

            Fix aexs = player.HorizontalAxis();
            physics.AirealMovement(aexs, simDeltaTime);
            Vec2 mov = body.selfImposedVelocity;
            // After the shot, air control is blended with the previous velocity by
            // airealControlBlend; at 0.5 the result is halfway between them.
            body.selfImposedVelocity = Vec2.Lerp(prev, mov, airealControlBlend);
        }

        // Final cap: self-imposed speed never exceeds physics.Speed, whether before or after
        // firing.
        if (Vec2.Magnitude(body.selfImposedVelocity) > physics.Speed)
        {
            body.selfImposedVelocity = Vec2.Normalized(body.selfImposedVelocity) * physics.Speed;
        }

        if (physics.IsGrounded())
        {
            physics.DropPlatformTest();
        }
    }
}
