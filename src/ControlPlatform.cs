/*
 * Lets a grounded player grab the platform under them and steer it with the stick while holding
 * the ability button. OnEnterAbility resets state and, when grounded, destroys the platform's
 * AnimateGround and plays grabGround, whose callback BeginChanneling turns off the animator so
 * sprites are picked by hand. Each simulation tick UpdateSim applies the stick as a force to the
 * platform's body, eases its home position within camera bounds, then OldUpdate picks a pose
 * sprite and particle placement from the stick direction relative to the ground normal. Leaving
 * the ground or releasing the button exits through the parameterless ExitAbility, which clears the
 * platform's isBeingControlled flag.
 */
using BoplFixedMath;
using UnityEngine;

public class ControlPlatform : MonoUpdatable, IAbilityComponent
{
    [SerializeField]
    private AnimationData animData;
    [SerializeField]
    private Fix upSensitivity = 0.5f;
    [SerializeField]
    private Fix downSensitivity = 0.5f;

    private PlayerInfo playerInfo;
    private Player player;
    private SpriteAnimator animator;
    private SpriteRenderer spriteRen;
    private PlayerBody body;
    private Ability ability;
    private PlayerPhysics physics;
    private ShakableCamera shakeCam;
    [SerializeField]
    private ParticleSystem sweatParticle;
    private Fix timeSinceActivation = 0;
    private DPhysicsBox hurtbox;

    [SerializeField]
    private float particlePositionRadius = 4f;

    public Fix platformForce = 10;
    public Fix SceneBoundLimitOffset = 5f;
    public Fix boulderForceMul01 = .5f;
    public Fix homePositionLerpSpeed = 1;
    /// <summary>
    /// Ticks between sprite and particle updates while channeling; with 2 they change on every
    /// third tick, because the counter must exceed this value.
    /// </summary>
    public int updatesBeforeAnimationUpdate = 2;
    private bool isChanneling;
    private int updateCount;

    public override void Init()
    {
    }

    public void OnScaleChanged(Fix scaleMultiplier)
    {
    }

    void Awake()
    {
        Updater.RegisterUpdatable(this);

        animator = GetComponent<SpriteAnimator>();
        spriteRen = GetComponent<SpriteRenderer>();
        body = GetComponent<PlayerBody>();
        ability = GetComponent<Ability>();
        physics = GetComponent<PlayerPhysics>();
        shakeCam = FindObjectOfType<ShakableCamera>();
        hurtbox = GetComponent<DPhysicsBox>();
    }

    public void OnEnterAbility()
    {
        sweatParticle.Stop();
        playerInfo = ability.GetPlayerInfo();
        player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);

        isChanneling = false;

        spriteRen.material = playerInfo.playerMaterial;

        physics.SyncPhysicsTo(playerInfo);
        hurtbox.UpdatePhysicsPositions();

        animator.enabled = true;

        body.externalVelocity = Vec2.zero;
        body.selfImposedVelocity = Vec2.zero;
        timeSinceActivation = 0;

        // When not grounded nothing starts here; the next UpdateSim that is not halted by time
        // stop finds the player off the ground and exits.
        if (playerInfo.isGrounded)
        {
            Updater.DestroyFix(physics.getAttachedGround().GetComponent<AnimateGround>());
            animator.beginAnimThenDoAction(animData.GetAnimation("grabGround"), BeginChanneling);
        }
    }

    private void BeginChanneling()
    {
        sweatParticle.Play();
        isChanneling = true;
        // With the animator disabled, UpdateAnimation sets sprites directly from the
        // groundPositions frames.
        animator.enabled = false;

        Vec2 inputVector = player.InputVector();
        UpdateAnimation(DetermineDirection(inputVector));
    }

    public void ExitAbility(AbilityExitInfo exitInfo)
    {
        body.rotation = Fix.Zero;
        exitInfo.groundedSpeed = physics.groundedSpeed;
        exitInfo.isGrounded = physics.IsGrounded();
        exitInfo.position = body.position;
        exitInfo.selfImposedVelocity = body.selfImposedVelocity;
        exitInfo.externalVelocity = body.externalVelocity;
        exitInfo.currentlyAttachedGround = physics.getAttachedGround();
        exitInfo.lastSprite = null;
        exitInfo.groundedLocalPosition = physics.LocalPlatformPos;
        exitInfo.radius = physics.radius;
        exitInfo.isFacingRight = playerInfo.isFacingRight;
        ability.ExitAbility(exitInfo);
    }

    private void ExitAbility()
    {
        // Clears the control flag on the held platform before handing off; the default exit info
        // is then filled in by the public overload.
        StickyRoundedRectangle platform = physics.getAttachedGround();

        if (platform != null)
        {
            AnimateVelocity anim = platform.GetComponent<AnimateVelocity>();

            if (anim != null)
            {
                anim.isBeingControlled = false;
            }
        }

        ExitAbility(default);
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        // External velocity decays to 80% each tick and the player is moved with zero input; both
        // run before the time-stop check, so they also happen while time is stopped.
        body.externalVelocity *= (Fix)0.8;
        physics.Move(Vec2.zero, simDeltaTime);

        if (GameTime.IsTimeStopped() && !player.isProtectedFromTimeStop)
        {
            return;
        }

        if (!physics.IsGrounded())
        {
            ExitAbility();
            return;
        }

        Vec2 stickInput = player.InputVector();

        Vec2 force = stickInput * platformForce;

        // Stick input below the deadzone gives no force and stops the sweat particles; any
        // stronger input restarts them.
        if (Vec2.Magnitude(stickInput) < Constants.DEADZONE)
        {
            if (sweatParticle.isPlaying)
            {
                sweatParticle.Stop();
            }

            force = Vec2.zero;
        }
        else if (!sweatParticle.isPlaying)
        {
            sweatParticle.Play();
        }


        // The force is applied at the player's position on the body of the ground being stood on,
        // so an off-center push can also turn it.
        BoplBody boplBody = physics.getAttachedGround().GetGroundBody(); // Get boulder we are standing on
        AnimateVelocity animateVelocity = boplBody.GetComponent<AnimateVelocity>();
        AnimateGround movingGround = boplBody.GetComponent<AnimateGround>();

        if (animateVelocity != null)
        {
            animateVelocity.isBeingControlled = true;
        }

        // Outside sudden death, a platform with AnimateVelocity takes the full force, and its home
        // becomes the point a fraction FixedDeltaTime * homePositionLerpSpeed of the way from its
        // position toward the old home, e.g. 1/60 at speed 1 puts it almost at the platform. That
        // point is clamped inside camera bounds shrunk by SceneBoundLimitOffset, with a y floor of
        // -10000. Other platforms get the force scaled by boulderForceMul01.
        if (animateVelocity != null && !GameSessionHandler.SuddenDeathInProgress)
        {
            Vec2 lerpBackPosition = Vec2.Lerp(boplBody.position, animateVelocity.HomePosition, GameTime.FixedDeltaTime(playerInfo.playerId, simDeltaTime) * homePositionLerpSpeed);
            lerpBackPosition = new Vec2(Fix.Clamp(lerpBackPosition.x, SceneBounds.Camera_XMin + SceneBoundLimitOffset, SceneBounds.Camera_XMax - SceneBoundLimitOffset), Fix.Clamp(lerpBackPosition.y, -10000, SceneBounds.Camera_YMax - SceneBoundLimitOffset));
            animateVelocity.HomePosition = lerpBackPosition;
            boplBody.AddForceAtPosition(force, body.position, ForceMode2D.Force);
        }
        else
        {
            boplBody.AddForceAtPosition(force * boulderForceMul01, body.position, ForceMode2D.Force);
        }

        // Moving-ground animation is disabled on every tick while controlled and is not re-enabled
        // in this class.
        if (movingGround != null)
        {
            movingGround.enabled = false;
        }

        OldUpdate(simDeltaTime);
    }

    private void OldUpdate(Fix SimdeltaTime)
    {
        timeSinceActivation += GameTime.FixedDeltaTime(playerInfo.playerId, SimdeltaTime);

        if (isChanneling && physics.getAttachedGround() != null)
        {
            updateCount++;
            Vec2 inputVector = player.InputVector();
            int temp_direction = DetermineDirection(inputVector);

            // The direction is computed every tick but applied only every few ticks, which
            // throttles sprite and particle changes.
            if (updateCount > updatesBeforeAnimationUpdate)
            {
                updateCount = 0;
                UpdateAnimation(temp_direction);
                UpdateParticlePosition(temp_direction);
            }
        }

        // Releasing the ability button exits here, after the timer and animation steps of this
        // tick.
        if (!player.AbilityButtonIsDown(playerInfo.AbilityButtonUsedIndex012))
        {
            ExitAbility();
        }
        
    }
    private void UpdateAnimation(int direction)
    {
        // Directions are 1-based, so direction 7 selects frame 6 of groundPositions; a negative
        // frame duration marks a mirrored frame and sets flipX.
        int animIndex = direction - 1;

        SpriteFrame[] anim = animData.GetAnimation("groundPositions");
        spriteRen.sprite = anim[animIndex].sprite;
        spriteRen.flipX = anim[animIndex].frameDuration < 0;
    }

    private void UpdateParticlePosition(int direction)
    {

        // Places the sweat particles above the player or on its right or left diagonal at
        // particlePositionRadius, rotated to point outward; the first matching branch wins, and a
        // direction with no branch leaves the particles where they were.
        if (direction == 7 || direction == 5 || direction == 2)
        {
            sweatParticle.gameObject.transform.localPosition = Vector2.up * particlePositionRadius;
            sweatParticle.gameObject.transform.localRotation = Quaternion.identity;
        }
        else if (direction == 1 || direction == 4 || direction == 7)
        {
            sweatParticle.gameObject.transform.localPosition = new Vector2(0.8660254f, 0.5f) * particlePositionRadius;
            sweatParticle.gameObject.transform.localRotation = Quaternion.FromToRotation(Vector2.up, new Vector2(0.5f, 0.8660254f));
        }
        else if (direction == 9 || direction == 5 || direction == 3)
        {
            sweatParticle.gameObject.transform.localPosition = new Vector2(-0.8660254f, 0.5f) * particlePositionRadius;
            sweatParticle.gameObject.transform.localRotation = Quaternion.FromToRotation(Vector2.up, new Vector2(-0.5f, 0.8660254f));
        }

    }

    private int DetermineDirection(Vec2 inputVector)
    {
        Vec2 normal = physics.getAttachedGround().currentNormal(body);
        // The tangent is the normal turned a quarter turn clockwise; dot products with the
        // normalized input measure how much the stick points along the ground versus away from it.
        Vec2 tangent = new Vec2(normal.y, -normal.x);
        Vec2 normalizedInput = Vec2.NormalizedSafe(inputVector);
        Fix tangentAngle = Vec2.Dot(normalizedInput, tangent);
        Fix normalAngle = Vec2.Dot(normalizedInput, normal); // The normal goes from boulder center to player, use this to determine if down, up or middle
        int temp_direction = -1;

        // An idle stick gives 7. With both sensitivities at 0.5, a normal component of at least
        // 0.5 gives 5 and at most -0.5 gives 2; otherwise the signs pick 6, 3, 4 or 1, e.g.
        // tangent 0.9 and normal 0.3 gives 6.
        if (Vec2.Magnitude(inputVector) < Constants.DEADZONE)
        {
            temp_direction = 7;
        }
        else if (normalAngle >= (Fix)1 - upSensitivity)
        {
            temp_direction = 5;
        }
        else if (normalAngle <= downSensitivity - (Fix)1)
        {
            temp_direction = 2;
        }
        else if (tangentAngle >= 0 && normalAngle >= 0)
        {
            temp_direction = 6;
        }
        else if (tangentAngle >= 0 && normalAngle <= 0)
        {
            temp_direction = 3;
        }
        else if (tangentAngle <= 0 && normalAngle >= 0)
        {
            temp_direction = 4;
        }
        else if (tangentAngle <= 0 && normalAngle <= 0)
        {
            temp_direction = 1;
        }

        return temp_direction;
    }
}
