/*
 * Runs a player's boulder-throwing ability on the fixed-point simulation. On entry a chain of
 * animation callbacks (enter, grab, pickup) shrinks the platform underfoot, may lift a nearby
 * attachable off it, and then spawns a boulder that is pinned to an animated hand position every
 * simulation step. UpdateSim drives the ThrowState machine for walking and turning, and throws
 * once the ability button has been released after the first press: during pickup a fresh boulder
 * is created and thrown at once, otherwise the held one is launched after the beginThrow
 * animation. The exit animation or a jump then calls ExitAbility, which hands control back to
 * Ability. Unity's Update only places the visual dummy and the smoke.
 */
using BoplFixedMath;
using UnityEngine;

public class MachoThrow2 : MonoUpdatable, IAbilityComponent
{
	/// <summary>
	/// Sprites indexed by (int)boulderType, so the list needs an entry for each platform type that
	/// can be picked up.
	/// </summary>
	public NamedSpriteList boulders;

	public AnimationData animData;

	private PlayerInfo playerInfo;

	private Player player;

	private DPhysicsBox hurtbox;

	private PlayerCollision playerCol;

	private SpriteAnimator animator;

	private SpriteRenderer spriteRen;

	private PlayerBody body;

	private Ability ability;

	private PlayerPhysics physics;

	/// <summary>
	/// Moves enter, pickup, idle, then idle/walk/turn, throwAnticipation and exit; the animation
	/// callbacks and UpdateSim are the only writers.
	/// </summary>
	private ThrowState state;

	private ShakableCamera shakeyCam;

	/// <summary>
	/// Shown in the hands while the pickup animation plays; its first child previews any attachable
	/// taken from the platform.
	/// </summary>
	[SerializeField]
	private SpriteRenderer boulderDummy;

	[SerializeField]
	private SpriteRenderer slimeTrail;

	/// <summary>
	/// Unscaled hand offsets per passed sprite of the pickup animation; the last entry is also the
	/// fallback for every other state, so the array must not be empty.
	/// </summary>
	public Vec2[] dummyPositions;

	/// <summary>
	/// Hand offsets per passed sprite while the beginThrow animation plays.
	/// </summary>
	public Vec2[] dummyPositionsPrepareThrow;

	/// <summary>
	/// Unscaled local hand offset picked in LateUpdateSim; heldPos, Update and quickThrowFirePos
	/// scale and mirror it.
	/// </summary>
	private Vec2 currentDummyPos;

	/// <summary>
	/// Smoke tint indexed by (int)boulderType; slime platforms use the platform's own colour
	/// instead.
	/// </summary>
	public Color[] boulderSmokeColors;

	public SpriteRenderer smokeEffectPrefab;

	private int abilityButtonIndex;

	/// <summary>
	/// Scales the velocity a held boulder picks up into a force on the player (see
	/// UpdateHeldBoulder).
	/// </summary>
	public Fix forceFromBoulder;

	/// <summary>
	/// Cleared on entry and latched true on the first step the ability button is up; no throw
	/// starts before that, so holding the button keeps the boulder in hand.
	/// </summary>
	private bool HasReleasedFirstAbilityButtonClick = false;

	private Fix chargeTime = Fix.Zero;

	/// <summary>
	/// True only during the grab animation, when the enter state shrinks the platform underfoot.
	/// </summary>
	private bool isGrabbingDirt = false;

	private bool facingRight;

	private PlatformType boulderType;

	private Color createdPlatfromColor;

	private SpriteRenderer smokeEffect;

	/// <summary>
	/// Multiplies the ground's radius when working out the corner speed factor in UpdateSim.
	/// </summary>
	public Fix playerRadiusHack = Fix.One;

	public int framesBeforeYouCanMoveAfterThrowing = 8;

	public int framesBeforeYouCanJumpAfterThrowing = 8;

	public Fix rotationVelOnThrow = Fix.One;

	/// <summary>
	/// Applied once on entry to the angular velocity of a boulder the player stands on.
	/// </summary>
	public Fix angVelMultiplierOnGround01;

	/// <summary>
	/// World distance along the platform surface within which an attachable or rope can be picked
	/// up.
	/// </summary>
	public Fix maxDistToPickupAttachable = Fix.One;

	private bool pickedUpRope;

	public int framesUntilPlatformShrinks = 5;

	/// <summary>
	/// Detached from its platform and deactivated on pickup; reactivated and rebuilt on the new
	/// boulder in attachPickupedAttachableToBoulder.
	/// </summary>
	private GameObject pickedupAttachable;

	[SerializeField]
	private Boulder boulderPrefab;

	public Vec2 projectileSpawnPos;

	public Vec2 projectileSpawnPos_low;

	public Fix throwSpeed;

	private const int maxRocks = 10;

	/// <summary>
	/// Every boulder this component creates is added here, in SpawnBoulder and in the quick-throw
	/// branch of Fire.
	/// </summary>
	private RingBufferSimple<Boulder> ringBuffer = new RingBufferSimple<Boulder>(10);

	private Boulder heldBoulder;

	/// <summary>
	/// Normalised in Fire; its y component is the smallest upward share a normal throw may have,
	/// relative to the body.
	/// </summary>
	public Vec2 minThrowVector;

	public Fix distfromGroundToHands;

	/// <summary>
	/// In Fire the strength bonus is (scale + p - 1) / p; for example p = 2 and hurtbox scale 3
	/// gives 2, while p = 1 gives the full 3, so a larger value softens the effect of scale.
	/// </summary>
	public Fix proportionOfExtraStrFromScale = Fix.One;

	public Fix quickThrowStr = Fix.One;

	public Fix quickThrowChargeScaling = Fix.One;

	/// <summary>
	/// Rate in shrinkPlatform; the per-step loss is also divided by the platform's area.
	/// </summary>
	public Fix scaleReductionOnGroundPlatform = Fix.One;

	/// <summary>
	/// After this many passed sprites of the pickup animation, a quick throw spawns at the current
	/// hand offset instead of projectileSpawnPos_low.
	/// </summary>
	public int spritesBeforeWeSwapToDummyPosition = 4;

	public enum ThrowState
	{

		enter,

		pickup,

		idle,

		walk,

		turn,

		throwAnticipation,

		exit
	}

	private void Awake()
	{
		// Registration makes the Updater call Init, UpdateSim and LateUpdateSim; everything else
		// is cached from the same GameObject.
		Updater.RegisterUpdatable(this);
		animator = GetComponent<SpriteAnimator>();
		spriteRen = GetComponent<SpriteRenderer>();
		body = GetComponent<PlayerBody>();
		ability = GetComponent<Ability>();
		physics = GetComponent<PlayerPhysics>();
		hurtbox = GetComponent<DPhysicsBox>();
		shakeyCam = Camera.main.transform.parent.gameObject.GetComponent<ShakableCamera>();
		playerCol = GetComponent<PlayerCollision>();
	}

	public override void Init()
	{
	}

	/// <summary>
	/// Flips the x scale to face along direction, judged against the attached ground's forward
	/// direction rather than world axes. When airborne, or when the direction is exactly
	/// perpendicular (dot of zero), facing is left unchanged.
	/// </summary>
	private void UpdateDirection(Vec2 direction)
	{
		StickyRoundedRectangle stickyRoundedRectangle = physics.getAttachedGround();
		if (stickyRoundedRectangle == null)
		{
			return;
		}
		Vec2 groundForward = stickyRoundedRectangle.forwardsDirection(body);
		Vector3 localScale = base.transform.localScale;
		Fix forwardDot = Vec2.Dot(groundForward, direction);
		if (forwardDot > 0L)
		{
			facingRight = true;
			localScale.x = Mathf.Abs(localScale.x);
			base.transform.localScale = localScale;
		}
		else if (forwardDot < 0L)
		{
			facingRight = false;
			localScale.x = 0f - Mathf.Abs(localScale.x);
			base.transform.localScale = localScale;
		}
	}

	public override void LateUpdateSim(Fix SimDeltaTime)
	{
		// Picks the hand offset for the current animation frame. For example, in pickup with 3
		// passed sprites and a 5-entry array this gives dummyPositions[3]; once frames run past
		// the array, or in any other state, it falls back to the last pickup entry.
		int numberOfPassedSprites = animator.getNumberOfPassedSprites();
		if (state == ThrowState.pickup && numberOfPassedSprites < dummyPositions.Length)
		{
			currentDummyPos = dummyPositions[numberOfPassedSprites];
		}
		else if (state == ThrowState.throwAnticipation && numberOfPassedSprites < dummyPositionsPrepareThrow.Length)
		{
			currentDummyPos = dummyPositionsPrepareThrow[numberOfPassedSprites];
		}
		else
		{
			currentDummyPos = dummyPositions[dummyPositions.Length - 1];
		}
		// A boulder dropped by other code is let go here so it is no longer pinned.
		if (heldBoulder != null && heldBoulder.HasBeenDropped())
		{
			heldBoulder = null;
		}
		// Pinning again after the simulation step keeps the boulder at the hands for rendering.
		UpdateHeldBoulder();
	}

	private void Update()
	{
		if (body == null || body.IsDestroyed)
		{
			return;
		}
		// Same offset as heldPos without the size lift: scaled by the player, mirrored for facing,
		// then rotated into the body's frame by complex multiplication with body.right.
		Vec2 handOffset = currentDummyPos * body.fixtrans.Scale;
		handOffset.x = (facingRight ? handOffset.x : (-handOffset.x));
		boulderDummy.transform.position = base.transform.position + (Vector3)Vec2.ComplexMul(body.right, handOffset);
		// Keeps the dummy from looking smaller than the smallest boulder the hitbox allows: the
		// local scale is set so that, under the player's x scale, its world size equals MinScale.
		if (Mathf.Abs(boulderDummy.transform.lossyScale.x) < (float)boulderPrefab.hitbox.MinScale)
		{
			float dummyScale = Mathf.Abs((float)boulderPrefab.hitbox.MinScale / base.transform.localScale.x);
			boulderDummy.transform.localScale = new Vector3(base.transform.localScale.x * dummyScale, dummyScale, 1f);
		}
		Vector3 localScale = boulderDummy.transform.localScale;
		// The dummy's x sign always follows the player's so the sprite mirrors with facing.
		localScale.x = Mathf.Sign(base.transform.localScale.x) * Mathf.Abs(localScale.x);
		boulderDummy.transform.localScale = localScale;
		if (smokeEffect != null)
		{
			// Keeps the smoke at the player's feet, one physics radius below along the transform's
			// up.
			smokeEffect.transform.position = base.transform.position - (float)physics.radius * base.transform.up;
		}
	}

	/// <summary>
	/// Pins the boulder to the hands and cancels its motion. Any velocity it gained since the last
	/// pin, such as from a hit, is passed to the player as force; dividing by inverseMass01
	/// multiplies by mass, and forceFromBoulder scales it.
	/// </summary>
	private void UpdateHeldBoulder()
	{
		if (heldBoulder != null && !heldBoulder.IsDestroyed)
		{
			heldBoulder.hitbox.position = heldPos();
			heldBoulder.hitbox.rotation = body.rotation;
			Vec2 velocity = heldBoulder.hitbox.velocity;
			heldBoulder.hitbox.velocity = Vec2.zero;
			heldBoulder.hitbox.angularVelocity = Fix.Zero;
			physics.AddForce(velocity * forceFromBoulder / physics.inverseMass01);
		}
	}

	/// <summary>
	/// Each step sets the aim point, latches the button release, keeps or drops the held boulder,
	/// starts a throw if allowed, runs the per-state movement and finally moves the player with
	/// MachoMove.
	/// </summary>
	public override void UpdateSim(Fix SimDeltaTime)
	{
		Vec2 moveVector = Vec2.zero;
		Vec2 inputVector = player.InputVector();
		Fix groundAlignment = physics.InputGroundAlignment(inputVector);
		bool inputFacesRight = groundAlignment > 0L;
		// Walk and turn fall back to idle below GROUNDALIGNMENTDEADZONE, while idle starts walking
		// at DEADZONE.
		bool hasMoveInput = Fix.Abs(groundAlignment) >= Constants.GROUNDALIGNMENTDEADZONE;
		player.CustomAimAbilityPosition = heldPos();
		if (!HasReleasedFirstAbilityButtonClick && !player.AbilityButtonIsDown(abilityButtonIndex))
		{
			HasReleasedFirstAbilityButtonClick = true;
		}
		if (heldBoulder != null && heldBoulder.HasBeenDropped())
		{
			heldBoulder = null;
		}
		UpdateHeldBoulder();
		if (heldBoulder != null)
		{
			// Hold runs every step; the boulder is let go if it was disabled or a magnet gun has
			// taken it.
			heldBoulder.Hold();
			if (!heldBoulder.isActiveAndEnabled && !heldBoulder.IsDestroyed)
			{
				heldBoulder.Drop();
				heldBoulder = null;
			}
			else if (heldBoulder.body.magnetGunHolder != null && !heldBoulder.IsDestroyed)
			{
				heldBoulder.Drop();
				heldBoulder = null;
			}
		}
		// Moving to throwAnticipation keeps this from triggering again next step; the throw itself
		// happens when beginThrow finishes, and the exit animation then ends the ability.
		if (state == ThrowState.idle || state == ThrowState.turn || state == ThrowState.walk)
		{
			if (HasReleasedFirstAbilityButtonClick)
			{
				state = ThrowState.throwAnticipation;
				animator.beginAnimThenDoAction(animData.GetAnimation("beginThrow"), delegate
				{
					UpdateDirection(player.AimVector());
					Fire(quickThrow: false);
					state = ThrowState.exit;
					animator.beginAnimThenDoAction(animData.GetAnimation("exit"), delegate
					{
						ExitAbility(default(AbilityExitInfo));
					});
				});
			}
		}
		else if (state == ThrowState.pickup && HasReleasedFirstAbilityButtonClick)
		{
			// During pickup the real boulder does not exist yet (SpawnBoulder runs when pickup
			// ends), so Fire creates one now, with strength growing with the pickup frames already
			// played.
			UpdateDirection(player.AimVector());
			Fire(quickThrow: true);
			state = ThrowState.exit;
			animator.beginAnimThenDoAction(animData.GetAnimation("exit"), delegate
			{
				ExitAbility(default(AbilityExitInfo));
			});
		}
		switch (state)
		{
		case ThrowState.enter:
		{
			// The platform only starts to shrink once the grab animation has passed
			// framesUntilPlatformShrinks sprites.
			int numberOfPassedSprites = animator.getNumberOfPassedSprites();
			if (isGrabbingDirt && numberOfPassedSprites > framesUntilPlatformShrinks)
			{
				shrinkPlatform(SimDeltaTime);
			}
			break;
		}
		case ThrowState.idle:
			// Awarded when idling on a live boulder-tagged platform whose Boulder has not been
			// dropped.
			if (!AchievementHandler.IsAchieved(AchievementHandler.AchievementEnum.BuildATowerOfMachoSlime) && physics.IsGrounded())
			{
				StickyRoundedRectangle stickyRoundedRectangle = physics.getAttachedGround();
				if (stickyRoundedRectangle != null && !stickyRoundedRectangle.IsDestroyed && stickyRoundedRectangle.CompareTag("boulder"))
				{
					Boulder boulder = stickyRoundedRectangle.GetComponent<Boulder>();
					if (boulder != null && !boulder.IsDestroyed && !boulder.HasBeenDropped())
					{
						AchievementHandler.TryAwardAchievement(AchievementHandler.AchievementEnum.BuildATowerOfMachoSlime);
					}
				}
			}
			if (Fix.Abs(groundAlignment) >= Constants.DEADZONE)
			{
				state = ThrowState.walk;
				animator.beginAnimThenPlayAnim(animData.GetAnimation("idleToWalk"), animData.GetAnimation("walk"));
			}
			break;
		case ThrowState.walk:
			// A turn flips facingRight at once, but the x scale is only flipped when the turn
			// animation finishes.
			if (!hasMoveInput)
			{
				state = ThrowState.idle;
				animator.beginAnim(animData.GetAnimation("idle"), null);
			}
			else if ((inputFacesRight && !facingRight) || (!inputFacesRight && facingRight))
			{
				facingRight = !facingRight;
				state = ThrowState.turn;
				animator.beginAnimThenDoAction(animData.GetAnimation("turn"), delegate
				{
					Vector3 turnedScale = base.transform.localScale;
					turnedScale.x *= -1f;
					base.transform.localScale = turnedScale;
					state = ThrowState.walk;
					animator.beginAnim(animData.GetAnimation("walk"), null);
				});
			}
			moveVector = inputVector;
			break;
		case ThrowState.turn:
			// Stopping mid-turn flips the scale right away so it matches facingRight, which was
			// already toggled when the turn began.
			if (!hasMoveInput)
			{
				state = ThrowState.idle;
				Vector3 flippedScale = base.transform.localScale;
				flippedScale.x *= -1f;
				base.transform.localScale = flippedScale;
				animator.beginAnim(animData.GetAnimation("idle"), null);
			}
			moveVector = inputVector;
			break;
		case ThrowState.exit:
			// Movement and jumping come back at separate frame counts of the exit animation; a
			// jump ends the ability early.
			if (animator.getNumberOfPassedSprites() > framesBeforeYouCanMoveAfterThrowing)
			{
				moveVector = inputVector;
			}
			if (animator.getNumberOfPassedSprites() > framesBeforeYouCanJumpAfterThrowing && player.jumpButton_PressedThisFrame())
			{
				physics.Jump();
				ExitAbility(new AbilityExitInfo
				{
					isGrounded = false
				});
				// Return skips MachoMove after control has been handed back.
				return;
			}
			break;
		}
		Fix speedFactor = Fix.One;
		if (physics.getAttachedGround() != null && !physics.getAttachedGround().IsDestroyed && physics.getAttachedGround().inCorner(body.position))
		{
			// In a corner, speed scales with the ground's radius, capped at full speed: radius 4
			// with playerRadiusHack 1 gives 4/10 = 0.4, radius 15 gives 1.
			speedFactor = Fix.Min(physics.getAttachedGround().rr.radius * playerRadiusHack, (Fix)10L) / (Fix)10L;
		}
		physics.MachoMove(moveVector, SimDeltaTime, speedFactor);
	}

	/// <summary>
	/// Resets per-use state, syncs physics and visuals from the PlayerInfo, copies the ground's
	/// look, then starts the animation chain and sets facing.
	/// </summary>
	public void OnEnterAbility()
	{
		pickedUpRope = false;
		pickedupAttachable = null;
		heldBoulder = null;
		boulderDummy.gameObject.SetActive(value: false);
		playerInfo = ability.GetPlayerInfo();
		player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);
		abilityButtonIndex = playerInfo.AbilityButtonUsedIndex012;
		HasReleasedFirstAbilityButtonClick = false;
		spriteRen.material = playerInfo.playerMaterial;
		// The self-imposed velocity is read before SyncPhysicsTo and written back to the body
		// after it.
		Vec2 selfImposedVelocity = playerInfo.selfImposedVelocity;
		physics.SyncPhysicsTo(playerInfo);
		hurtbox.UpdatePhysicsPositions();
		body.selfImposedVelocity = selfImposedVelocity;
		state = ThrowState.enter;
		player.InMachoThrow = true;
		slimeTrail.material = player.Color;
        // Clears any attachable preview left from an earlier use.
        boulderDummy.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = null;
        boulderDummy.transform.GetChild(0).localScale = Vector3.one;
		StickyRoundedRectangle stickyRoundedRectangle = physics.getAttachedGround();
		// The boulder copies the ground's type and colour; when airborne these fields keep their
		// values from the last use.
		if (stickyRoundedRectangle != null)
		{
			boulderType = stickyRoundedRectangle.platformType;
			createdPlatfromColor = stickyRoundedRectangle.GetComponent<SpriteRenderer>().color;
			boulderDummy.sprite = boulders.sprites[(int)boulderType].sprite;
			boulderDummy.color = createdPlatfromColor;
		}
		isGrabbingDirt = false;
		StickyRoundedRectangle groundedRR = physics.getAttachedGround();
		// Damps the spin of a boulder the player stands on.
		if ((bool)groundedRR && !groundedRR.IsDestroyed && groundedRR.CompareTag("boulder"))
		{
			groundedRR.rr.angularVelocity *= angVelMultiplierOnGround01;
		}
		// Callback chain: at the end of enter, smoke and sound, attachable pickup and grabbing
		// start; at the end of grab, the pickup state and the dummy; at the end of pickup, idle
		// and the real boulder. groundedRR is the ground at entry, captured for the closure.
		animator.beginAnimThenDoAction(animData.GetAnimation("enter"), delegate
		{
			GameObject smokeObject = FixTransform.InstantiateFixed(smokeEffectPrefab.gameObject, body.position - body.up * physics.radius, body.rotation);
			smokeEffect = smokeObject.GetComponent<SpriteRenderer>();
			smokeEffect.transform.localScale = base.transform.localScale;
			AudioManager.Get().Play("pickupBoulder");
			if (boulderType == PlatformType.slime)
			{
				smokeEffect.color = createdPlatfromColor;
			}
			else
			{
				smokeEffect.color = boulderSmokeColors[(int)boulderType];
			}
			if (groundedRR != null && !groundedRR.IsDestroyed)
			{
				pickUpNearbyAttachables(groundedRR);
			}
			isGrabbingDirt = true;
			animator.beginAnimThenDoAction(animData.GetAnimation("grab"), delegate
			{
				isGrabbingDirt = false;
				state = ThrowState.pickup;
				boulderDummy.gameObject.SetActive(value: true);
				animator.beginAnimThenDoAction(animData.GetAnimation("pickup"), delegate
				{
					state = ThrowState.idle;
					SpawnBoulder();
					boulderDummy.gameObject.SetActive(value: false);
					animator.beginAnimation(animData.GetAnimation("idle"));
				});
			});
		});
		// Facing starts from the PlayerInfo and may then be overridden by the aim direction when
		// grounded.
		facingRight = playerInfo.isFacingRight;
		float facingSign = (facingRight ? 1 : (-1));
		base.transform.localScale = new Vector3(Mathf.Abs(base.transform.localScale.x) * facingSign, base.transform.localScale.y, base.transform.localScale.z);
		UpdateDirection(player.AimVector());
	}

	/// <summary>
	/// Picks the nearest terrain child or rope end on the platform within
	/// maxDistToPickupAttachable. A rope is only remembered; any other attachable is taken off the
	/// platform now and previewed on the dummy.
	/// </summary>
	private void pickUpNearbyAttachables(StickyRoundedRectangle srr)
	{
		srr.UpdateBounds();
		Fix circumference = srr.Circumference();
		GameObject closestAttachable = null;
		Fix closestDistance = Fix.MaxValue;
		for (int i = 0; i < srr.transform.childCount; i++)
		{
			GameObject childObject = srr.transform.GetChild(i).gameObject;
			// Only children on the two terrain layers count, and each is expected to carry an
			// IPlatformAttachable.
			if (childObject.layer != LayerMask.NameToLayer("LethalTerrain") && childObject.layer != LayerMask.NameToLayer("NonLethalTerrain"))
			{
				continue;
			}
			Fix distance = Fix.Abs(childObject.GetComponent<IPlatformAttachable>().LocalPlatformPosition - physics.LocalPlatformPos);
			// Local platform positions wrap around 0..1, so distance takes the shorter way: 0.95
			// and 0.05 give 0.9, then min(0.9, 0.1) = 0.1, which the circumference turns into
			// world distance.
			distance = Fix.Min(distance, Fix.One - distance);
			if (distance * circumference < maxDistToPickupAttachable && distance < closestDistance)
			{
				closestDistance = distance;
				closestAttachable = childObject;
			}
		}
		int ropeLayer = LayerMask.NameToLayer("Rope");
		pickedUpRope = false;
		// Ropes are found by scanning all updatables on the Rope layer whose platform parent has
		// the same HierarchyNumber as the current ground; closestDistance is shared, so a rope
		// must beat the best terrain child.
		for (int j = 0; j < Updater.updatables.Count; j++)
		{
			if (Updater.updatables[j].gameObject.layer != ropeLayer)
			{
				continue;
			}
			RopeAttachment ropeAttachment = Updater.updatables[j].GetComponent<RopeAttachment>();
			if (!(ropeAttachment != null) || !ropeAttachment.IsPlatformAttachment())
			{
				continue;
			}
			StickyRoundedRectangle platformParent = ropeAttachment.GetPlatformParent();
			StickyRoundedRectangle stickyRoundedRectangle = physics.getAttachedGround();
			if (stickyRoundedRectangle == null || stickyRoundedRectangle.IsDestroyed || platformParent == null || platformParent.IsDestroyed || platformParent.HierarchyNumber != stickyRoundedRectangle.HierarchyNumber)
			{
				continue;
			}
			Fix ropeDistance = Fix.Abs(ropeAttachment.LocalPlatformPosition - physics.LocalPlatformPos);
			ropeDistance = Fix.Min(ropeDistance, Fix.One - ropeDistance);
			if (ropeDistance * circumference < maxDistToPickupAttachable && ropeDistance < closestDistance)
			{
				closestDistance = ropeDistance;
				closestAttachable = ropeAttachment.gameObject;
				pickedUpRope = true;
			}
		}
		// A rope stays where it is until attachPickupedAttachableToBoulder moves it onto the new
		// boulder.
		if (pickedUpRope)
		{
			pickedupAttachable = closestAttachable;
			return;
		}
		if (closestAttachable != null)
		{
			pickedupAttachable = closestAttachable;
			SimpleSparkNode sparkNode = closestAttachable.GetComponent<SimpleSparkNode>();
			SpikeAttack spikeAttack = closestAttachable.GetComponent<SpikeAttack>();
			RocketEngine rocketEngine = closestAttachable.GetComponent<RocketEngine>();
			// Unparented and deactivated so it leaves the shrinking platform; its collider is also
			// removed from the platform's composite body by type.
			pickedupAttachable.transform.parent = null;
			pickedupAttachable.SetActive(value: false);
            pickedupAttachable.GetComponent<FixTransform>().startScale = Vector3.one;
			if ((bool)sparkNode)
			{
				int instanceID = closestAttachable.GetComponent<DPhysicsCircle>().GetPhysicsParent().instanceId;
				CompositeBody compositeParent = DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(instanceID)].compositeParent;
				DetPhysics.Get().RemoveCircleFromComposite(instanceID, compositeParent);
			}
			else if ((bool)spikeAttack)
			{
				int instanceID2 = closestAttachable.GetComponent<DPhysicsBox>().GetPhysicsParent().instanceId;
				CompositeBody compositeParent2 = DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(instanceID2)].compositeParent;
				DetPhysics.Get().RemoveBoxFromComposite(instanceID2, compositeParent2);
			}
			else if ((bool)rocketEngine)
			{
				int instanceID3 = closestAttachable.GetComponent<DPhysicsBox>().GetPhysicsParent().instanceId;
				CompositeBody compositeParent3 = DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(instanceID3)].compositeParent;
				DetPhysics.Get().RemoveBoxFromComposite(instanceID3, compositeParent3);
			}
			Transform child = boulderDummy.transform.GetChild(0);
			child.GetComponent<SpriteRenderer>().sprite = pickedupAttachable.GetComponent<SpriteRenderer>().sprite;
			// The preview copies the attachable's sprite, and its scale is divided by the player's
			// y scale so the world size matches.
			child.localScale = (float)pickedupAttachable.GetComponent<FixTransform>().Scale / base.transform.localScale.y * Vector3.one;
			if ((bool)sparkNode)
			{
				child.transform.rotation = base.transform.rotation;
				// Offsets add the attachable's SurfaceOffset, divided by the player's y scale to
				// stay in the dummy's local units.
				child.localPosition = new Vector3(0f, 2.5f + (float)pickedupAttachable.GetComponent<IPlatformAttachable>().SurfaceOffset / base.transform.localScale.y, 1f);
			}
			else if ((bool)spikeAttack)
			{
				child.transform.rotation = Quaternion.Euler(0f, 0f, 180f) * base.transform.rotation;
				child.localPosition = new Vector3(0f, 1.05f + (float)pickedupAttachable.GetComponent<IPlatformAttachable>().SurfaceOffset / base.transform.localScale.y, 1f);
			}
			else if ((bool)rocketEngine)
			{
				// A rocket is turned a quarter turn one way or the other according to facing.
				if (facingRight)
				{
					child.transform.rotation = Quaternion.Euler(0f, 0f, 90f) * base.transform.rotation;
				}
				else
				{
					child.transform.rotation = Quaternion.Euler(0f, 0f, 270f) * base.transform.rotation;
				}
				child.localPosition = new Vector3(-2.5f - (float)pickedupAttachable.GetComponent<IPlatformAttachable>().SurfaceOffset / base.transform.localScale.y, 0f, 1f);
			}
		}
	}

	private void DoThrow()
	{
		UpdateDirection(player.AimVector());
		Fire(quickThrow: false);
	}

	private void shrinkPlatform(Fix deltaTime)
	{
		// The loss per step is Scale * deltaTime * rate / area: scale 1, deltaTime 0.02, rate 10
		// and area 4 give a loss of 0.05. The platform is destroyed once it reaches MinScale.
		StickyRoundedRectangle stickyRoundedRectangle = physics.getAttachedGround();
		if (stickyRoundedRectangle != null && !stickyRoundedRectangle.IsDestroyed)
		{
			Fix platformArea = stickyRoundedRectangle.rr.PlatformArea();
			stickyRoundedRectangle.rr.Scale -= stickyRoundedRectangle.rr.Scale * deltaTime * scaleReductionOnGroundPlatform / platformArea;
			if (stickyRoundedRectangle.rr.Scale <= stickyRoundedRectangle.rr.MinScale)
			{
				Updater.DestroyFix(stickyRoundedRectangle.gameObject);
			}
		}
	}

	private void attachPickupedAttachableToBoulder(StickyRoundedRectangle boulderSrr)
	{
		if (pickedupAttachable == null)
		{
			return;
		}
		SimpleSparkNode sparkNode = pickedupAttachable.GetComponent<SimpleSparkNode>();
		SpikeAttack spikeAttack = pickedupAttachable.GetComponent<SpikeAttack>();
		RocketEngine rocketEngine = pickedupAttachable.GetComponent<RocketEngine>();
		RopeAttachment ropeAttachment = pickedupAttachable.GetComponent<RopeAttachment>();
		// Reactivated first, then re-seated on the boulder according to its type.
		pickedupAttachable.gameObject.SetActive(value: true);
		if ((bool)ropeAttachment)
		{
			// The rope is attached toward a point 100 units below it along the body's down, then
			// placed at the middle of the boulder's perimeter.
			Vec2 attachPoint = ropeAttachment.GetComponent<FixTransform>().position - body.up * (Fix)100L;
			Vec2 previousEndPosition = ropeAttachment.GetFixTrans().position;
			boulderSrr.UpdateBounds();
			ropeAttachment.AttachToPlatform(attachPoint, boulderSrr, ropeAttachment.GetInitializedRopeBody(), ropeAttachment.topAttachment);
			ropeAttachment.LocalPlatformPosition = Fix.One / (Fix)2L;
			ropeAttachment.RepositionOnParent();
			Vec2 newEndPosition = ropeAttachment.GetFixTrans().position;
			RopeBody initializedRopeBody = ropeAttachment.GetInitializedRopeBody();
			// The first half of the segments is moved by the same shift as the rope end, and
			// segmentPrev is set equal to segment before the rope is simulated.
			Vec2 shift = newEndPosition - previousEndPosition;
			for (int i = 0; i < initializedRopeBody.segmentCount / 2; i++)
			{
				initializedRopeBody.segment[i] += shift;
			}
			for (int j = 0; j < initializedRopeBody.segmentCount; j++)
			{
				initializedRopeBody.segmentPrev[j] = initializedRopeBody.segment[j];
			}
			DetPhysics.Get().SimulateRope(initializedRopeBody, null);
		}
		else if ((bool)sparkNode)
		{
			// The spark node is reparented to the boulder, and both its transform and its physics
			// body get zero orientation before re-initialising with the offset divided by scale.
			sparkNode.transform.parent = boulderSrr.transform;
			FixTransform sparkFixTrans = sparkNode.GetComponent<FixTransform>();
			Fix scale = sparkFixTrans.Scale;
			sparkFixTrans.rotation = Fix.Zero;
			int sparkColliderIndex = DetPhysics.Get().circles.ColliderIndex(sparkNode.gameObject.GetInstanceID());
			DetPhysics.Get().circles.physicsBodies[sparkColliderIndex].orientation = Fix.Zero;
			sparkNode.Initialize(sparkNode.GetPlayerId(), sparkNode.childNode, sparkNode.SurfaceOffset / scale, Fix.Zero, boulderSrr, scale, skipInit: true);
		}
		else if ((bool)spikeAttack)
		{
			spikeAttack.transform.parent = boulderSrr.transform;
			FixTransform spikeFixTrans = spikeAttack.GetComponent<FixTransform>();
			Fix spikeScale = spikeFixTrans.Scale;
			// Spikes are turned half a turn from the boulder's rotation and initialised toward a
			// point 1000 units along their down.
			spikeFixTrans.rotation = boulderSrr.GetGroundBody().rotation + Fix.Pi;
			spikeAttack.Initialize(spikeFixTrans.position - spikeFixTrans.up * (Fix)1000L, spikeAttack.SurfaceOffset / spikeScale, boulderSrr, spikeScale, init: true, init2: true);
		}
		else if ((bool)rocketEngine)
		{
			rocketEngine.transform.parent = boulderSrr.transform;
			FixTransform rocketFixTrans = rocketEngine.GetComponent<FixTransform>();
			Fix rocketScale = rocketFixTrans.Scale;
			// The rocket's rotation is set a quarter turn from the boulder, plus a half turn when
			// facing left, and is mirrored into its physics body.
			rocketFixTrans.rotation = boulderSrr.GetGroundBody().rotation + Fix.PiOver2 + (facingRight ? Fix.Zero : Fix.Pi);
			int rocketColliderIndex = DetPhysics.Get().boxes.ColliderIndex(rocketEngine.gameObject.GetInstanceID());
			DetPhysics.Get().boxes.physicsBodies[rocketColliderIndex].orientation = rocketFixTrans.rotation;
			rocketEngine.RocketEngineInit(boulderSrr, rocketEngine.SurfaceOffset / rocketScale, rocketFixTrans.position + rocketFixTrans.up * (Fix)1000L, rocketScale, rocketEngine.ownerId, true, true);
		}
	}

	private void SpawnBoulder()
	{
		// The real boulder takes the dummy's sprite and colour and the player's scale; ManualInit
		// runs after the scale is set, and the attachable is added last.
		Vec2 position = heldPos();
		heldBoulder = FixTransform.InstantiateFixed(boulderPrefab, position);
		heldBoulder.hitbox.position = heldPos();
		StickyRoundedRectangle boulderPlatform = heldBoulder.GetComponent<StickyRoundedRectangle>();
		boulderPlatform.platformType = boulderType;
		SpriteRenderer boulderRenderer = heldBoulder.GetComponent<SpriteRenderer>();
		boulderRenderer.sprite = boulderDummy.sprite;
		boulderRenderer.color = boulderDummy.color;
		heldBoulder.hitbox.Scale = body.fixtrans.Scale;
		ringBuffer.Add(heldBoulder);
		heldBoulder.hitbox.ManualInit();
		attachPickupedAttachableToBoulder(boulderPlatform);
	}

	/// <summary>
	/// Quick throws create their own boulder; normal throws launch the held one and return early if
	/// there is none or it is inactive. The direction is the aim, or facing when the aim is zero,
	/// clamped to a minimum upward angle.
	/// </summary>
	private void Fire(bool quickThrow)
	{
		DPhysicsRoundedRect dPhysicsRoundedRect;
		Boulder boulder;
		if (quickThrow)
		{
			Vec2 position = (quickThrow ? quickThrowFirePos() : firePos());
			boulder = FixTransform.InstantiateFixed(boulderPrefab, position);
			dPhysicsRoundedRect = boulder.hitbox;
			dPhysicsRoundedRect.Scale = body.fixtrans.Scale;
			ringBuffer.Add(boulder);
			dPhysicsRoundedRect.ManualInit();
			dPhysicsRoundedRect.Scale = body.fixtrans.Scale;
			StickyRoundedRectangle boulderPlatform = dPhysicsRoundedRect.GetComponent<StickyRoundedRectangle>();
			boulderPlatform.platformType = boulderType;
			SpriteRenderer boulderRenderer = dPhysicsRoundedRect.GetComponent<SpriteRenderer>();
			boulderRenderer.sprite = boulderDummy.sprite;
			boulderRenderer.color = boulderDummy.color;
			attachPickupedAttachableToBoulder(boulderPlatform);
		}
		else
		{
			boulder = heldBoulder;
			dPhysicsRoundedRect = heldBoulder?.hitbox;
		}
		if (boulder == null || !boulder.isActiveAndEnabled)
		{
			return;
		}
		boulder.Drop();
		AudioManager.Get().Play("throwBoulder");
		Vec2 minThrowDir = (quickThrow ? Vec2.right : Vec2.NormalizedSafe(minThrowVector));
		Vec2 throwDir = player.AimVector();
		if (throwDir == Vec2.zero)
		{
			throwDir = body.right * (facingRight ? Fix.One : (-Fix.One));
		}
		// If the upward share is below the minimum, the direction becomes minThrowDir rotated into
		// the body's frame, mirrored when aiming backward. For a quick throw minThrowDir is right,
		// so only throws below horizontal are clamped, to horizontal.
		if (Vec2.Dot(body.up, throwDir) < Vec2.Dot(minThrowDir, Vec2.up))
		{
			if (Vec2.Dot(body.right, throwDir) < Fix.Zero)
			{
				minThrowDir.x *= -Fix.One;
				throwDir = Vec2.ComplexMul(minThrowDir, body.right);
			}
			else
			{
				throwDir = Vec2.ComplexMul(minThrowDir, body.right);
			}
		}
		// A quick throw grows with pickup frames: strength 20, 6 frames and scaling 2 give 32.
		// Multiplying by inverseMass turns this impulse-like value into velocity.
		Fix throwStrength = (quickThrow ? (quickThrowStr + (Fix)(long)animator.getNumberOfPassedSprites() * quickThrowChargeScaling) : throwSpeed);
		Fix scaleBonus = (hurtbox.Scale + (proportionOfExtraStrFromScale - Fix.One)) / proportionOfExtraStrFromScale;
		dPhysicsRoundedRect.velocity = throwDir * throwStrength * scaleBonus * dPhysicsRoundedRect.inverseMass;
		// The spin is always opposite in sign to facing.
		dPhysicsRoundedRect.angularVelocity = ((!facingRight) ? rotationVelOnThrow : (-rotationVelOnThrow));
		boulderDummy.gameObject.SetActive(value: false);
		heldBoulder = null;
	}

	private void OnDrawGizmos()
	{
		// Draws the same clamped throw direction as Fire uses for normal throws, plus the
		// throw-preparation hand offsets.
		Vec2 minThrowDir = Vec2.NormalizedSafe(minThrowVector);
		if (player != null)
		{
			Vec2 throwDir = player.AimVector();
			if (Vec2.Dot(body.up, throwDir) < Vec2.Dot(minThrowDir, Vec2.up))
			{
				if (Vec2.Dot(body.right, throwDir) < Fix.Zero)
				{
					minThrowDir.x *= -Fix.One;
					throwDir = Vec2.ComplexMul(minThrowDir, body.right);
				}
				else
				{
					throwDir = Vec2.ComplexMul(minThrowDir, body.right);
				}
			}
			UnityEngine.Debug.DrawLine((Vector3)heldPos(), (Vector3)heldPos() + (Vector3)throwDir * 10f);
		}
		for (int i = 0; i < dummyPositionsPrepareThrow.Length; i++)
		{
			Gizmos.DrawWireSphere(base.transform.position + (Vector3)dummyPositionsPrepareThrow[i], 1.5f);
		}
	}

	private Vec2 firePos()
	{
		// The spawn offset is scaled by the player, mirrored for facing and rotated into the
		// body's frame.
		Vec2 spawnOffset = projectileSpawnPos * body.fixtrans.Scale;
		spawnOffset.x = (facingRight ? spawnOffset.x : (-spawnOffset.x));
		return body.position + Vec2.ComplexMul(body.right, spawnOffset);
	}

	private Vec2 quickThrowFirePos()
	{
		int numberOfPassedSprites = animator.getNumberOfPassedSprites();
		Vec2 spawnOffset = projectileSpawnPos_low * body.fixtrans.Scale;
		// currentDummyPos is used here as it stands, without the player-scale factor applied to
		// projectileSpawnPos_low.
		if (numberOfPassedSprites > spritesBeforeWeSwapToDummyPosition)
		{
			spawnOffset = currentDummyPos;
		}
		spawnOffset.x = (facingRight ? spawnOffset.x : (-spawnOffset.x));
		return body.position + Vec2.ComplexMul(body.right, spawnOffset);
	}

	private Vec2 heldPos()
	{
		Vec2 holdOffset = currentDummyPos * body.fixtrans.Scale;
		holdOffset.x = (facingRight ? holdOffset.x : (-holdOffset.x));
		if (heldBoulder != null)
		{
			// Lifts the hands for larger boulders and players: radius 2, boulder scale 1.5,
			// distfromGroundToHands 3 and player scale 1.5 give 2 * 0.5 + 3 * 0.5 = 2.5; at scale
			// 1 there is no lift.
			holdOffset.y += boulderPrefab.hitbox.radius * (heldBoulder.hitbox.Scale - Fix.One) + distfromGroundToHands * (body.fixtrans.Scale - Fix.One);
		}
		return body.position + Vec2.ComplexMul(body.right, holdOffset);
	}

	public void ExitAbility(AbilityExitInfo exitInfo)
	{
		// Dropping releases the pin so the boulder is free once the ability ends.
		if (heldBoulder != null)
		{
			heldBoulder.Drop();
		}
		player.InMachoThrow = false;
		// Rotation is cleared and the exit info is filled from live physics, overwriting fields
		// such as isGrounded that the caller set.
		body.rotation = Fix.Zero;
		exitInfo.groundedSpeed = physics.groundedSpeed;
		exitInfo.isGrounded = physics.IsGrounded();
		exitInfo.position = body.position;
		exitInfo.selfImposedVelocity = body.selfImposedVelocity;
		exitInfo.currentlyAttachedGround = physics.getAttachedGround();
		exitInfo.lastSprite = spriteRen.sprite;
		exitInfo.groundedLocalPosition = physics.LocalPlatformPos;
		exitInfo.radius = physics.radius;
		exitInfo.isFacingRight = facingRight;
		// Facing is re-read from the input after isFacingRight has been captured for the exit
		// info.
		UpdateDirection(player.InputVector());
		ability.ExitAbility(exitInfo);
	}

	public void OnScaleChanged(Fix scaleMultiplier)
	{
	}
}
