/*
 * Runs a playable brawler form: it syncs from the player's info on entry, reads input every
 * simulation tick and moves through a small state machine with three punch stages and a landing
 * reaction. UpdateSim first calls OldUpdate to turn input into state changes, then moves the body
 * according to the new state. Many state changes happen later, inside animation-completion
 * callbacks, rather than in either method. Punch hitboxes are tested on one sprite of each punch
 * stage: players inside are killed, and other bodies are pushed. The physics landing event drives
 * AirToGround, and ExitAbility packs the current physics state back into the ability.
 */
using BoplFixedMath;
using System.Collections.Generic;
using UnityEngine;
using BFix = BoplFixedMath.Fix;

/// <summary>
/// Registered with Updater in Awake, so UpdateSim runs on the deterministic simulation tick rather
/// than in Unity's Update.
/// </summary>
public class Machoman : MonoUpdatable, IAbilityComponent
{

    // Cooldowns for ability 1, 2, 3
    [SerializeField]
    BFix[] AbilityCooldowns = new BFix[3];

	[SerializeField]
	BFix spawnBounce = 10;
    /// <summary>
    /// Supplies every animation and velocity map by string key, such as "run", "punch1",
    /// "recovery1" and "air".
    /// </summary>
    public AnimationData animData;

	/// <summary>
	/// Scales speed only while runLand has passed at most 3 sprites; for example, a Speed of 10
	/// moves at 8.
	/// </summary>
	public BFix LandrunSpeedModifier = (BFix)0.8f;
    /// <summary>
    /// Used for the punch1 lunge (fewer than 2 passed sprites) and for steered movement in the
    /// active part of any punch once its lunge is over.
    /// </summary>
    public BFix punch1_3speedModifier = (BFix)0.4f;
    /// <summary>
    /// Used for the forward lunge of both punch2 and punch3, while fewer than 3 sprites have
    /// passed.
    /// </summary>
    public BFix punch2SpeedModifier = (BFix)2f;
    /// <summary>
    /// Force magnitude applied to each non-player body that a punch hitbox overlaps.
    /// </summary>
    [SerializeField]
    BFix punchStr = 100;
    /// <summary>
    /// Force magnitude pushed into the ground body when punch3's hit frame lands while grounded.
    /// </summary>
    [SerializeField]
    BFix downPunchStr = 100;
    /// <summary>
    /// Reused as the output buffer for every CollideBox query; only the first hitCount entries of a
    /// query are valid.
    /// </summary>
    PhysicsParent[] punchedTargets = new PhysicsParent[10]; // max 10 targets
    /// <summary>
    /// Trauma value added to the camera shake on a grounded punch3 hit.
    /// </summary>
    [SerializeField]
    float downPunchCameraTrauma = 0.3f;

    /// <summary>
    /// Applied each tick to the ground under the body in the blocking, punch and general movement
    /// paths, but not in transforming, landIdle or early runLand.
    /// </summary>
    [SerializeField]
    BFix ConstantDownForce = 10;

    /// <summary>
    /// Sign source for transform.localScale.x; OldUpdate rewrites the scale from this at the end of
    /// each tick.
    /// </summary>
    bool facingRight = true;

    [SerializeField]
	BFix instantJumpTeleportDistance = BFix.One;

    /// <summary>
    /// Impulse magnitude pushed into the ground when landing.
    /// </summary>
    [SerializeField]
    BFix forceOnLanding = 30;
    // Fields
    PlayerInfo playerInfo;
	/// <summary>
	/// Resolved in OnEnterAbility from playerInfo.playerId; all input reads go through it.
	/// </summary>
	Player player;

    /// <summary>
    /// ExitAbility fills its own parameter of the same name, not this field.
    /// </summary>
    AbilityExitInfo exitInfo;

	// DPhysicsBox for the machoman's hurtbox
	DPhysicsBox hurtbox;
	/// <summary>
	/// Its blocking invulnerability flag is set or cleared every tick in UpdateSim.
	/// </summary>
	PlayerCollision playerCol;


    SpriteAnimator animator;

    SpriteRenderer spriteRen;

    PlayerBody body;


    Ability ability;

    PlayerPhysics physics;

    /// <summary>
    /// Read by both the OldUpdate switch and the UpdateSim movement branches; animation callbacks
    /// also write it between ticks.
    /// </summary>
    MachoState state;
	/// <summary>
	/// Selects the hitbox list, launch direction and hit frame for the current stage of the
	/// three-punch combo.
	/// </summary>
	PunchState punchState;
    /// <summary>
    /// False during a punch's active animation and true during its recovery animation. Hitboxes are
    /// tested only while it is false; jump, block and the next combo stage are accepted only while
    /// it is true.
    /// </summary>
    bool inPunchRecover;

	/// <summary>
	/// Per-ability time accumulated in OldUpdate; it is compared with AbilityCooldowns in
	/// CanUseAbility, and index 0 is zeroed by EnterPunch.
	/// </summary>
	BFix[] timeSinceAbilityActivated;

	/// <summary>
	/// Each rectangle's pos is an offset from body.position, with x mirrored when facing left; size
	/// is the full width and height.
	/// </summary>
	[SerializeField]
	List<RectangleF> hitboxesPunch1;

    [SerializeField]
    List<RectangleF> hitboxesPunch2;

    [SerializeField]
    List<RectangleF> hitboxesPunch3;

    /// <summary>
    /// Layer filter passed to CollideBox, so only these layers can be punched.
    /// </summary>
    [SerializeField]
    LayerMask punchableThings;

    /// <summary>
    /// Found on the parent of the main camera; shakeCamera calls it through a null-conditional.
    /// </summary>
    ShakableCamera shakeyCam;

    /// <summary>
    /// Remembers a press, release, press sequence during a punch, so a second tap during the active
    /// animation queues the next stage for when recovery starts.
    /// </summary>
    PunchInputBuffer InputBuffer;


    /// <summary>
    /// Refreshed from the body so that Y-speed-based animations pick frames from the current
    /// velocity.
    /// </summary>
    SpeedContainer animationSpeedContainer;

	void Awake()
	{
		animator = GetComponent<SpriteAnimator>();
		spriteRen = GetComponent<SpriteRenderer>();
		body = GetComponent<PlayerBody>();
		ability = GetComponent<Ability>();
        physics = GetComponent<PlayerPhysics>();
        exitInfo = new AbilityExitInfo();

        // AirToGround runs on every ground attach and overwrites whatever state is current,
        // including punch or blocking.
        physics.OnAttachedToGround += AirToGround;

        animationSpeedContainer = new SpeedContainer();
        // Large starting values make CanUseAbility pass at once, for any cooldown below 10000.
        timeSinceAbilityActivated = new BFix[3] { 10000, 10000, 10000 };

        hurtbox = GetComponent<DPhysicsBox>();

        // Assumes the main camera has a parent transform.
        shakeyCam = Camera.main.transform.parent.gameObject.GetComponent<ShakableCamera>();

        playerCol = GetComponent<PlayerCollision>();


        // Without this registration, neither UpdateSim nor input handling would run.
        Updater.RegisterUpdatable(this);

    }

    public void OnEnterAbility()
    {
        // OldUpdate's switch has no transforming case, and UpdateSim returns early in this state,
        // so input is ignored until the transform animation finishes.
        state = MachoState.transforming;
        punchState = PunchState.nothing;
		inPunchRecover = false;
		// Runs after "transform" finishes: it turns physics back on and enters the air state with
		// the current sprite as the anticipation frame.
		animator.beginAnimThenDoAction(animData.GetAnimation("transform"), () => {
            physics.enabled = true;
            OnNoLongerGrounded(spriteRen.sprite);
            animationSpeedContainer.UpdateWithBody(body);
		});
		playerInfo = ability.GetPlayerInfo();
		player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);
        spriteRen.material = playerInfo.playerMaterial;
		// Position is synced before the hurtbox is updated and physics is disabled, so the form
		// starts where the player stood.
		physics.SyncPhysicsTo(playerInfo);
		hurtbox.UpdatePhysicsPositions();
		physics.enabled = false;
		physics.UnGround();
        body.selfImposedVelocity = Vec2.zero;
        facingRight = playerInfo.isFacingRight;
        // Converts facing into a scale sign: a positive x scale faces right and a negative one
        // faces left.
        float multiplier = facingRight ? 1 : -1;
        transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * multiplier, transform.localScale.y, transform.localScale.z);

		// force the horizontalness, MACHOMAN MUST BE GROUNDED
        body.rotation = BFix.Zero;


        animationSpeedContainer.UpdateWithBody(body);


        // Resets the timers to 1000 on every entry, so any cooldown below that is ready
        // immediately.
        for (int i = 0; i < timeSinceAbilityActivated.Length; i++)
        {
            timeSinceAbilityActivated[i] = 1000;
        }
	}




    /// <summary>
    /// Ungrounds first, then snapshots grounded state, position, velocity, attached ground, sprite
    /// and radius into the given info before handing it to the ability.
    /// </summary>
    public void ExitAbility(AbilityExitInfo exitInfo)
    {
        body.rotation = BFix.Zero;
        physics.UnGround(true, false);
        exitInfo.groundedSpeed = physics.groundedSpeed;
        exitInfo.isGrounded = physics.IsGrounded();
        exitInfo.position = body.position;
        exitInfo.selfImposedVelocity = body.selfImposedVelocity;
        exitInfo.currentlyAttachedGround = physics.getAttachedGround();
        exitInfo.lastSprite = spriteRen.sprite;
        exitInfo.groundedLocalPosition = physics.LocalPlatformPos;
        exitInfo.radius = physics.radius;
        ability.ExitAbility(exitInfo);
    }


    /// <summary>
    /// OldUpdate runs first so that a state changed by input this tick already picks the movement
    /// branch below.
    /// </summary>
    public override void UpdateSim(BFix SimDeltaTime)
    {

        OldUpdate(SimDeltaTime);

        // Called every tick, so invulnerability lasts exactly as long as the blocking state.
        playerCol.SetInvulnerable(state == MachoState.blocking, PlayerCollision.Mask_IsBlocking);

        if (state == MachoState.transforming) return;

        if(state == MachoState.landIdle)
        {
            // Pattern used throughout: scale Speed, Move, then restore it, because Move reads
            // Speed; for example, 10 becomes 5 in landIdle.
            BFix temp = physics.Speed;
            physics.Speed *= (BFix)0.5f;
            physics.Move(player.InputVector(), SimDeltaTime);
            physics.Speed = temp;
            return;
        }

        // After 3 passed sprites, runLand falls through to the general movement path at the
        // bottom, even though state stays runLand until its callback fires.
        if (state == MachoState.runLand && animator.getNumberOfPassedSprites() <= 3)
        {
            BFix temp = physics.Speed;
            physics.Speed *= LandrunSpeedModifier;
            physics.Move(player.InputVector(), SimDeltaTime);
            physics.Speed = temp;
            return;
        }

        if (state == MachoState.blocking)
        {
            // A zero input vector keeps physics stepping while the player stands still.
            physics.Move(Vec2.zero, SimDeltaTime);
            animationSpeedContainer.UpdateWithBody(body);



            if (physics.IsGrounded())
            {
                // Presses the platform downward at the body's position while standing on it.
                physics.getAttachedGround().GetGroundBody().AddForceAtPosition(ConstantDownForce * Vec2.down, body.position, ForceMode2D.Force);
            }
            return;
        }

        // Hitboxes are tested every active tick; BoxCastPunchHitboxes itself narrows this to the
        // hit frame.
        if(state == MachoState.punch)
        {
            if (!inPunchRecover)
            {
                List<RectangleF> hitboxes = null;
                switch (punchState)
                {
                    case PunchState.punch1:
                        hitboxes = hitboxesPunch1;
                        break;
                    case PunchState.punch2:
                        hitboxes = hitboxesPunch2;
                        break;
                    case PunchState.punch3:
                        hitboxes = hitboxesPunch3;
                        break;
                    default:
                        break;
                }

                if (hitboxes != null)
                {
                    BoxCastPunchHitboxes(hitboxes);
                }
            }

            // The lunge direction comes from the scale sign, not from input: a negative x scale
            // lunges left.
            if ((punchState == PunchState.punch2 || punchState == PunchState.punch3) && animator.getNumberOfPassedSprites() < 3 && !inPunchRecover)
            {
                BFix temp = physics.Speed;
                physics.Speed *= punch2SpeedModifier;
                physics.Move(Vec2.right * ((transform.localScale.x < 0) ? -1 : 1), SimDeltaTime);
                physics.Speed = temp;
            }
            else if(punchState == PunchState.punch1 && animator.getNumberOfPassedSprites() < 2 && !inPunchRecover)
            {
                BFix temp = physics.Speed;
                physics.Speed *= punch1_3speedModifier;
                physics.Move(Vec2.right * ((transform.localScale.x < 0) ? -1 : 1), SimDeltaTime);
                physics.Speed = temp;
            }
            else if (inPunchRecover)
            {
                BFix temp2 = physics.Speed;
                physics.Move(player.InputVector(), SimDeltaTime);
                physics.Speed = temp2;
            }
            else
            {
                BFix temp = physics.Speed;
                physics.Speed *= punch1_3speedModifier;
                physics.Move(player.InputVector(), SimDeltaTime);
                physics.Speed = temp;
            }

            animationSpeedContainer.UpdateWithBody(body);



            if(physics.IsGrounded())
            {
                physics.getAttachedGround().GetGroundBody().AddForceAtPosition(ConstantDownForce * Vec2.down, body.position, ForceMode2D.Force);
            }
            return;
        }




        // Handles idle, run, air, turn and late runLand.
        if (physics.IsGrounded())
        {
            physics.getAttachedGround().GetGroundBody().AddForceAtPosition(ConstantDownForce * Vec2.down, body.position, ForceMode2D.Force);
        }

        physics.Move(player.InputVector(), SimDeltaTime);

        animationSpeedContainer.UpdateWithBody(body);



    }





    void shakeCamera(float trauma)
    {
        shakeyCam?.AddTrauma(trauma);
    }






	// SPECIAL 1, PUNCH
    void BoxCastPunchHitboxes(List<RectangleF> hitboxes)
    {
        // launchDirection and hitFrame are chosen per stage. Only the punch3 direction is read,
        // for the ground push, because body launches recompute the direction for each target.
        Vec2 launchDirection = Vec2.zero;
        int hitFrame         = -1;





        switch (punchState)
        {
            case PunchState.punch1:
                launchDirection    = body.rotation * Vec2.up;
                hitFrame           = 2;
                break;
            case PunchState.punch2:
                launchDirection    = body.rotation * Vec2.right * ((transform.localScale.x < 0) ? BFix.One : -BFix.One);
                hitFrame           = 1;

                break;
            case PunchState.punch3:
                launchDirection    = body.rotation * Vec2.down;
                hitFrame           = 3;


                break;
            default:
                launchDirection    = Vec2.zero;
                hitFrame           = -1;
                break;
        }




        // Acts while passed sprites minus one equals hitFrame; for example, punch1 (hitFrame 2)
        // hits when 3 sprites have passed. It holds for every tick that count lasts, so effects
        // repeat on each of those ticks.
        if (animator.getNumberOfPassedSprites() - 1 != hitFrame)
        {
            return;
        }


        // The push is applied at the feet, body.position minus up times radius.
        if(punchState == PunchState.punch3 && physics.IsGrounded())
        {
            physics.getAttachedGround().GetGroundBody().AddForceAtPosition(launchDirection * downPunchStr, body.position - body.up * physics.radius, ForceMode2D.Force);
            shakeCamera(downPunchCameraTrauma);
        }

        
        for(int i = 0; i < hitboxes.Count; i++)
        {
            Vec2 point = hitboxes[i].pos;
            // Mirrors the hitbox offset for facing; for example, pos (1.5, 0) becomes (-1.5, 0)
            // when facing left.
            point.x *= (transform.localScale.x < 0) ? -BFix.One : BFix.One;

            Box hitbox = default(Box);
            hitbox.center = body.position + point;
            // Half extents and their inverses come from the full size; for example, size (4, 2)
            // gives half extents (2, 1) and inverseExtents (0.5, 1).
            hitbox.right = Vec2.right * hitboxes[i].size.x / 2L;
            hitbox.up = Vec2.up * hitboxes[i].size.y / 2L;
            hitbox.inverseExtents = new Vec2(2L / hitboxes[i].size.x, 2L / hitboxes[i].size.y);
            int hitCount = DetPhysics.Get().CollideBox(hitbox, ref punchedTargets, punchableThings);

            for(int p = 0; p < hitCount; p++)
            {
                // Skips this form's own hurtbox.
                if (punchedTargets[p].instanceId == hurtbox.gameObject.GetInstanceID()) continue;

                // A player in range is killed, with this player credited as the killer.
                PlayerCollision other = punchedTargets[p].fixTrans.GetComponent<PlayerCollision>();
                if (other != null)
                {
                    // it's a player
                    other.killPlayer(playerInfo.playerId, true);
                    continue;
                }

                BoplBody otherBody = punchedTargets[p].fixTrans.GetComponent<BoplBody>();

                if(otherBody != null && otherBody.isActiveAndEnabled)
                {
                    // The platform currently stood on is never launched.
                    if (physics.IsGrounded() && otherBody.gameObject.GetInstanceID() == physics.getAttachedGround().ThisGameObject().GetInstanceID())
                    {
                        continue;
                    }

                    // Pushes away from the hitbox centre; a hitbox at (1, 0) and a body at (3, 0)
                    // give direction (1, 0) times punchStr.
                    launchDirection = Vec2.NormalizedSafe((otherBody.position - (body.position + point)));
                    otherBody.AddForceAtPosition(launchDirection * punchStr, body.position + point, ForceMode2D.Force);
                }




                
            }
        }
    }





	void DebugDrawBox(Rect rect)
	{
		// Corners come from the rect extents, with x scaled by localScale.x so the box mirrors
		// with facing, then rotated and offset by the transform; the four lines trace the outline.
		Vector2 bl = (Vector2)(transform.position + transform.rotation * new Vector2(rect.xMax * transform.localScale.x, rect.yMax));
        Vector2 br = (Vector2)(transform.position + transform.rotation * new Vector2(rect.xMin * transform.localScale.x, rect.yMax));
        Vector2 tl = (Vector2)(transform.position + transform.rotation * new Vector2(rect.xMin * transform.localScale.x, rect.yMin));
        Vector2 tr = (Vector2)(transform.position + transform.rotation * new Vector2(rect.xMax * transform.localScale.x, rect.yMin));

        Debug.DrawLine(bl, br, Color.green);
        Debug.DrawLine(br, tl, Color.green);
        Debug.DrawLine(tl, tr, Color.green);
        Debug.DrawLine(tr, bl, Color.green);
    }


    /// <summary>
    /// Grounded input is projected onto the ground's forward direction for this body, so turning
    /// works on slopes; in the air the raw horizontal axis is used. Callers compare its sign with
    /// the facing.
    /// </summary>
    BFix RelativeInput()
    {
        BFix r = BFix.Zero;

        if (physics.IsGrounded())
        {
            r = Vec2.Dot(physics.getAttachedGround().forwardsDirection(body), player.InputVector());
        }
        else
        {
            r = player.HorizontalAxis();
        }

        return r;
    }

    bool CanUseAbility(int i)
    {
        // Strictly greater: a timer exactly equal to its cooldown is still blocked.
        return timeSinceAbilityActivated[i] > AbilityCooldowns[i] && player.CanUseAbilities;
    }


    /// <summary>
    /// Advances the ability timers, reads input once, applies one state transition from the switch,
    /// then settles facing and scale.
    /// </summary>
    void OldUpdate(BFix dTime)
    {
        for (int i = 0; i < timeSinceAbilityActivated.Length; i++)
        {
            timeSinceAbilityActivated[i] += dTime;
        }

        bool JumpButton    = player.jumpButton_PressedThisFrame();

        bool AbilityButton = player.AbilityButtonIsDown(0);
        bool BlockButton   = false;
        bool SpecialButton = player.AbilityButtonIsDown(2);

        BFix RelativeInput = this.RelativeInput();

		// whether or not the player is actively using their joystick. helps with margin of error
		bool JoystickActive = player.InputVector().x != 0 || player.InputVector().y != 0;

		switch (state)
        {
            // Priority order is jump, then block, then punch, then starting to run.
            case MachoState.idle:
                if (JumpButton)
                {
                    Jump();
                }
                else if (BlockButton && CanUseAbility(1))
                {
                    EnterBlock();
                }
                else if (AbilityButton && CanUseAbility(0))
                {
                    EnterPunch();
                }
                else if (JoystickActive)
                {
                    state = MachoState.run;
                    animator.beginAnimation(animData.GetAnimation("run"));
                }
                break;

            case MachoState.run:

				// Facing sign; for example, facing right (+1) with RelativeInput -0.7 gives a
				// negative product and starts a turn.
				BFix temp = facingRight? BFix.One : -BFix.One;
				if (JumpButton)
                {
                    Jump();
                }
                else if (BlockButton && CanUseAbility(1))
                {
                    EnterBlock();
                }
                else if (AbilityButton && CanUseAbility(0))
                {
                    EnterPunch();
                }
                else if (!JoystickActive)
                {
                    state = MachoState.idle;
                    animator.beginAnimation(animData.GetAnimation("idle"));
                }
				else if (temp * RelativeInput < 0 & JoystickActive)
				{
					state = MachoState.turn;
					// Facing flips only when the turn animation completes; until then the sprite
					// keeps the old facing.
					animator.beginAnimThenDoAction(animData.GetAnimation("turn"), () => {
						facingRight = !facingRight;
						animator.beginAnimation(animData.GetAnimation("run"));
						state = MachoState.run;

						transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * (facingRight ? 1 : -1), transform.localScale.y, transform.localScale.z);
					});
				}
                break;

            // There is no run or idle transition here; leaving this state happens through the land
            // animation callback or an action.
            case MachoState.landIdle:
                if (JumpButton)
                {
                    Jump();
                }
                else if (BlockButton && CanUseAbility(1))
                {
                    EnterBlock();
                }
                else if (AbilityButton && CanUseAbility(0))
                {
                    EnterPunch();
                }
                break;

            // Landing is handled by AirToGround; facing in the air is updated after the switch.
            case MachoState.air:

                if (BlockButton && CanUseAbility(1))
                {
                    EnterBlock();
                }

                break;

            // Cancelling a turn into block, punch or idle flips facing immediately, committing to
            // the new direction.
            case MachoState.turn:

                if (JumpButton)
                {
                    Jump();
                }
                else if (BlockButton && CanUseAbility(1))
                {
                    EnterBlock();

					facingRight = !facingRight;
					transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * (facingRight ? 1 : -1), transform.localScale.y, transform.localScale.z);
				}
                else if (AbilityButton && CanUseAbility(0))
                {
                    facingRight = !facingRight;
                    transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * (facingRight ? 1 : -1), transform.localScale.y, transform.localScale.z);
                    EnterPunch();
                }
                else if (!JoystickActive)
                {
                    state = MachoState.idle;
					facingRight = !facingRight;
					animator.beginAnimation(animData.GetAnimation("idle"));
                }
                else if ((facingRight ? BFix.One : -BFix.One) * RelativeInput > 0 & JoystickActive)
                {
                    state = MachoState.turn;
					facingRight = !facingRight;
					transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * (facingRight ? 1 : -1), transform.localScale.y, transform.localScale.z);
					animator.beginAnimThenDoAction(animData.GetAnimation("turn"), () => {
						facingRight = !facingRight;
						animator.beginAnimation(animData.GetAnimation("run"));
						state = MachoState.run;

						transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * (facingRight ? 1 : -1), transform.localScale.y, transform.localScale.z);
					});
				}
				break;

            case MachoState.runLand:

                if (JumpButton)
                {
                    Jump();
                }
                else if (BlockButton && CanUseAbility(1))
                {
                    EnterBlock();
                }
                else if (AbilityButton && CanUseAbility(0))
                {
                    EnterPunch();
                }
                else if (!JoystickActive)
                {
                    state = MachoState.idle;
                    animator.beginAnimation(animData.GetAnimation("idle"));
                }
                else if ((facingRight ? BFix.One : -BFix.One) * RelativeInput < 0 & JoystickActive)
                {
                    facingRight = !facingRight;
                }
                break;

            case MachoState.blocking:

                // Releasing block returns to idle on the ground, or to the air state with the
                // current sprite.
                if (!BlockButton)
                {
                    if (physics.IsGrounded())
                    {
                        state = MachoState.idle;
                        animator.beginAnimation(animData.GetAnimation("idle"));
                    }
                    else
                    {
                        OnNoLongerGrounded(spriteRen.sprite);
                    }
                }


                break;

			case MachoState.punch:

				////////////////// INPUT BUFFER ////
				if (InputBuffer == PunchInputBuffer.nothing & AbilityButton)
				{
					InputBuffer = PunchInputBuffer.down;
				}
				else if (InputBuffer == PunchInputBuffer.down && !AbilityButton)
				{
					InputBuffer = PunchInputBuffer.up;
				}
				else if (InputBuffer == PunchInputBuffer.up & AbilityButton)
				{
					InputBuffer = PunchInputBuffer.down2;
				}


                // Jump and block can only cancel a punch during its recovery.
                if(JumpButton && inPunchRecover)
                {
                    Jump();
                    InputBuffer = PunchInputBuffer.nothing;
                }
                else if (BlockButton && CanUseAbility(1) && inPunchRecover)
                {
                    EnterBlock();
                }
                else
                {

                    if (inPunchRecover && punchState == PunchState.punch1)
                    {
                        // A held button also chains, because AbilityButtonIsDown reports holding,
                        // not a fresh press.
                        if (AbilityButton || InputBuffer == PunchInputBuffer.down2)
                        {
                            punchState = PunchState.punch2;
                            InputBuffer = PunchInputBuffer.nothing;

                            inPunchRecover = false;
                            animator.beginAnimThenDoAction(animData.GetAnimation("punch2"), () => {

                                inPunchRecover = true;
                                animator.beginAnimThenDoAction(animData.GetAnimation("recovery2"), () => {
                                    InputBuffer = PunchInputBuffer.nothing;
                                    state = MachoState.idle;
                                    inPunchRecover = false;
                                    animator.beginAnimation(animData.GetAnimation("idle"));
                                });
                            });
                            break;
                        }
                    }

                    // Punch3's recovery has no continuation, so the combo ends after three stages.
                    if (inPunchRecover && punchState == PunchState.punch2)
                    {
                        if (AbilityButton || InputBuffer == PunchInputBuffer.down2)
                        {
                            punchState = PunchState.punch3;
                            InputBuffer = PunchInputBuffer.nothing;

                            inPunchRecover = false;
                            animator.beginAnimThenDoAction(animData.GetAnimation("punch3"), () => {


                                inPunchRecover = true;
                                animator.beginAnimThenDoAction(animData.GetAnimation("recovery3"), () => {
                                    InputBuffer = PunchInputBuffer.nothing;
                                    state = MachoState.idle;
                                    inPunchRecover = false;
                                    animator.beginAnimation(animData.GetAnimation("idle"));
                                });

                            });
                        }
                    }
                }







                break;
            default:
                break;
        }
        // Airborne facing follows input each tick; a RelativeInput of exactly zero counts as
        // facing right.
        if (!physics.IsGrounded() & JoystickActive)
        {
            facingRight = RelativeInput >= 0;

        }
        // Rewriting the scale from facingRight every tick keeps the sprite consistent with facing.
        transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * (facingRight? 1 : -1), transform.localScale.y, transform.localScale.z);
    }

    /// <summary>
    /// We have started the Punch downstate
    /// </summary>
    void EnterPunch()
    {
        // Zeroing the timer starts the punch cooldown; the chain then runs punch1, then recovery1,
        // then idle unless input continues the combo.
        timeSinceAbilityActivated[0] = BFix.Zero;
        state = MachoState.punch;
        punchState = PunchState.punch1;

        InputBuffer = PunchInputBuffer.nothing;

		inPunchRecover = false;
		animator.beginAnimThenDoAction(animData.GetAnimation("punch1"), () => {

			inPunchRecover = true;
            animator.beginAnimThenDoAction(animData.GetAnimation("recovery1"), () => {
                state = MachoState.idle;
                inPunchRecover = false;
                animator.beginAnimation(animData.GetAnimation("idle"));
            });
        });
    }
    /// <summary>
    /// Set true for blocking
    /// </summary>
    void EnterBlock()
    {
        // Clears the punch buffer so a later punch does not start with stale taps.
        state = MachoState.blocking;
        InputBuffer = PunchInputBuffer.nothing;
        animator.beginAnimation(animData.GetAnimation("block"));
    }

    /// <summary>
    /// We jump
    /// </summary>
    void Jump()
    {
		// Clears self-imposed velocity before physics.Jump.
		body.selfImposedVelocity = Vec2.zero;
        physics.Jump();
        
        // The sound key is built from "slimeJump" plus the player's Id.
        AudioManager.Get().Play("slimeJump" + player.Id);

        // Uses the first frame of the "air" velocity map as the anticipation frame.
        OnNoLongerGrounded(animData.GetVelocityMap("air")[0].sprite);
    }


    /// <summary>
    /// Runs from the physics landing event; it picks a landing animation based on input and pushes
    /// the platform that was landed on.
    /// </summary>
    void AirToGround(RaycastInformation collision)
    {
        // Get the sticky body of whatever thing machoman is standing on
        StickyRoundedRectangle ground = collision.pp.fixTrans.GetComponent<StickyRoundedRectangle>();

        // Physics may still be disabled from OnEnterAbility if the landing comes before the
        // transform animation ends.
        if (physics.enabled == false)
        {
            physics.enabled = true;
        }

        // Input beyond the deadzone lands into running; otherwise it lands into standing, and the
        // callback then moves to run or idle.
        if (BFix.Abs(RelativeInput()) > Constants.DEADZONE)
        {
            state = MachoState.runLand;
            animator.beginAnimThenPlayAnim(animData.GetAnimation("runLand"), animData.GetAnimation("run"), () => {
                state = MachoState.run;
            });
        }
        else
        {
            state = MachoState.landIdle;
            animator.beginAnimThenPlayAnim(animData.GetAnimation("land"), animData.GetAnimation("idle"), () => {
                state = MachoState.idle;
            });
        }


        // Impulse from the body toward the contact point; a contact directly below pushes the
        // ground straight down with magnitude forceOnLanding.
        ground.GetGroundBody().AddForceAtPosition(Vec2.NormalizedSafe(collision.nearPos - body.position) * forceOnLanding, body.position, ForceMode2D.Impulse);


        AudioManager.Get().Play("slimeLand" + player.Id);


        if (ground.currentNormal(body).y < 0)
        { 
        }
    }

	/// <summary>
	/// Refreshes the speed container before starting the Y-speed animation, so its first frame
	/// choice uses the current velocity.
	/// </summary>
	void OnNoLongerGrounded(Sprite anticipationFrame)
	{
        state = MachoState.air;
        animationSpeedContainer.UpdateWithBody(body);
		animator.beginYSpeedBasedAnimation(animData.GetVelocityMap("air"), animData.GetAnimation("airLoop"), anticipationFrame, animationSpeedContainer);
	}


    public void OnScaleChanged(BFix scaleMultiplier)
    {
    }

    public override void Init()
    {

    }
}
