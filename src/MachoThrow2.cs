using BoplFixedMath;
using UnityEngine;

public class MachoThrow2 : MonoUpdatable, IAbilityComponent
{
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

	private ThrowState state;

	private ShakableCamera shakeyCam;

	[SerializeField]
	private SpriteRenderer boulderDummy;

	[SerializeField]
	private SpriteRenderer slimeTrail;

	public Vec2[] dummyPositions;

	public Vec2[] dummyPositionsPrepareThrow;

	private Vec2 currentDummyPos;

	public Color[] boulderSmokeColors;

	public SpriteRenderer smokeEffectPrefab;

	private int abilityButtonIndex;

	public Fix forceFromBoulder;

	private bool HasReleasedFirstAbilityButtonClick = false;

	private Fix chargeTime = Fix.Zero;

	private bool isGrabbingDirt = false;

	private bool facingRight;

	private PlatformType boulderType;

	private Color createdPlatfromColor;

	private SpriteRenderer smokeEffect;

	public Fix playerRadiusHack = Fix.One;

	public int framesBeforeYouCanMoveAfterThrowing = 8;

	public int framesBeforeYouCanJumpAfterThrowing = 8;

	public Fix rotationVelOnThrow = Fix.One;

	public Fix angVelMultiplierOnGround01;

	public Fix maxDistToPickupAttachable = Fix.One;

	private bool pickedUpRope;

	public int framesUntilPlatformShrinks = 5;

	private GameObject pickedupAttachable;

	[SerializeField]
	private Boulder boulderPrefab;

	public Vec2 projectileSpawnPos;

	public Vec2 projectileSpawnPos_low;

	public Fix throwSpeed;

	private const int maxRocks = 10;

	/// <summary>
	/// At most ten boulders are tracked in the ring buffer. Each new boulder is added to it, both
	/// those spawned on pickup and those from quick throws.
	/// </summary>
	private RingBufferSimple<Boulder> ringBuffer = new RingBufferSimple<Boulder>(10);

	private Boulder heldBoulder;

	public Vec2 minThrowVector;

	public Fix distfromGroundToHands;

	public Fix proportionOfExtraStrFromScale = Fix.One;

	public Fix quickThrowStr = Fix.One;

	public Fix quickThrowChargeScaling = Fix.One;

	public Fix scaleReductionOnGroundPlatform = Fix.One;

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

	private void UpdateDirection(Vec2 direction)
	{
		StickyRoundedRectangle stickyRoundedRectangle = physics.getAttachedGround();
		if (stickyRoundedRectangle == null)
		{
			return;
		}
		Vec2 lhs = stickyRoundedRectangle.forwardsDirection(body);
		Vector3 localScale = base.transform.localScale;
		Fix fix = Vec2.Dot(lhs, direction);
		// A zero dot product, meaning the aim is straight up or down relative to the ground,
		// leaves the facing direction unchanged.
		if (fix > 0L)
		{
			facingRight = true;
			localScale.x = Mathf.Abs(localScale.x);
			base.transform.localScale = localScale;
		}
		else if (fix < 0L)
		{
			facingRight = false;
			localScale.x = 0f - Mathf.Abs(localScale.x);
			base.transform.localScale = localScale;
		}
	}

	public override void LateUpdateSim(Fix SimDeltaTime)
	{
		int numberOfPassedSprites = animator.getNumberOfPassedSprites();
		// The dummy follows per-sprite hand offsets while the pickup and throw wind-up animations
		// play. Otherwise it rests at the last pickup offset.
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
		if (heldBoulder != null && heldBoulder.HasBeenDropped())
		{
			heldBoulder = null;
		}
		UpdateHeldBoulder();
	}

	private void Update()
	{
		if (body == null || body.IsDestroyed)
		{
			return;
		}
		Vec2 lhs = currentDummyPos * body.fixtrans.Scale;
		lhs.x = (facingRight ? lhs.x : (-lhs.x));
		boulderDummy.transform.position = base.transform.position + (Vector3)Vec2.ComplexMul(body.right, lhs);
		// The dummy is kept at or above the boulder hitbox's minimum scale, so it never looks
		// smaller than any boulder that could be spawned.
		if (Mathf.Abs(boulderDummy.transform.lossyScale.x) < (float)boulderPrefab.hitbox.MinScale)
		{
			float d = Mathf.Abs((float)boulderPrefab.hitbox.MinScale / base.transform.localScale.x);
			boulderDummy.transform.localScale = new Vector3(base.transform.localScale.x * d, d, 1f);
		}
		Vector3 localScale = boulderDummy.transform.localScale;
		localScale.x = Mathf.Sign(base.transform.localScale.x) * Mathf.Abs(localScale.x);
		boulderDummy.transform.localScale = localScale;
		if (smokeEffect != null)
		{
			smokeEffect.transform.position = base.transform.position - (float)physics.radius * base.transform.up;
		}
	}

	private void UpdateHeldBoulder()
	{
		if (heldBoulder != null && !heldBoulder.IsDestroyed)
		{
			heldBoulder.hitbox.position = heldPos();
			heldBoulder.hitbox.rotation = body.rotation;
			Vec2 velocity = heldBoulder.hitbox.velocity;
			heldBoulder.hitbox.velocity = Vec2.zero;
			heldBoulder.hitbox.angularVelocity = Fix.Zero;
			// While held, the boulder is pinned to the hands every step. The velocity that the
			// physics gave it since the last step is removed and passed to the player as a push,
			// scaled by forceFromBoulder, so hits on the boulder move the carrier.
			physics.AddForce(velocity * forceFromBoulder / physics.inverseMass01);
		}
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
		Vec2 vec = Vec2.zero;
		Vec2 vec2 = player.InputVector();
		Fix fix = physics.InputGroundAlignment(vec2);
		bool flag = fix > 0L;
		bool flag2 = Fix.Abs(fix) >= Constants.GROUNDALIGNMENTDEADZONE;
		player.CustomAimAbilityPosition = heldPos();
		// The button is usually still down from activating the ability. A throw is only triggered
		// after it has been released once, so the activating press never fires by itself.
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
			heldBoulder.Hold();
			// A boulder that has been disabled, or grabbed by a magnet gun, is let go so that it
			// is not pinned to the hands again on the next step.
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
		// Once the boulder is held, the release itself starts the charged throw. During pickup, a
		// release instead makes a quick throw, which spawns a new boulder at once.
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
			int numberOfPassedSprites = animator.getNumberOfPassedSprites();
			// The ground only shrinks during the grab animation, and only after
			// framesUntilPlatformShrinks sprites have played.
			if (isGrabbingDirt && numberOfPassedSprites > framesUntilPlatformShrinks)
			{
				shrinkPlatform(SimDeltaTime);
			}
			break;
		}
		case ThrowState.idle:
			// The achievement is only awarded while standing on a boulder that has not been
			// dropped, which means one that someone is still holding.
			if (!AchievementHandler.IsAchieved(AchievementHandler.AchievementEnum.BuildATowerOfMachoSlime) && physics.IsGrounded())
			{
				StickyRoundedRectangle stickyRoundedRectangle = physics.getAttachedGround();
				if (stickyRoundedRectangle != null && !stickyRoundedRectangle.IsDestroyed && stickyRoundedRectangle.CompareTag("boulder"))
				{
					Boulder component = stickyRoundedRectangle.GetComponent<Boulder>();
					if (component != null && !component.IsDestroyed && !component.HasBeenDropped())
					{
						AchievementHandler.TryAwardAchievement(AchievementHandler.AchievementEnum.BuildATowerOfMachoSlime);
					}
				}
			}
			if (Fix.Abs(fix) >= Constants.DEADZONE)
			{
				state = ThrowState.walk;
				animator.beginAnimThenPlayAnim(animData.GetAnimation("idleToWalk"), animData.GetAnimation("walk"));
			}
			break;
		case ThrowState.walk:
			if (!flag2)
			{
				state = ThrowState.idle;
				animator.beginAnim(animData.GetAnimation("idle"), null);
			}
			else if ((flag && !facingRight) || (!flag && facingRight))
			{
				facingRight = !facingRight;
				state = ThrowState.turn;
				animator.beginAnimThenDoAction(animData.GetAnimation("turn"), delegate
				{
					Vector3 localScale3 = base.transform.localScale;
					localScale3.x *= -1f;
					base.transform.localScale = localScale3;
					state = ThrowState.walk;
					animator.beginAnim(animData.GetAnimation("walk"), null);
				});
			}
			vec = vec2;
			break;
		// If input stops partway through a turn, the direction was already toggled, so the scale
		// is flipped here because the turn callback will not run.
		case ThrowState.turn:
			if (!flag2)
			{
				state = ThrowState.idle;
				Vector3 localScale2 = base.transform.localScale;
				localScale2.x *= -1f;
				base.transform.localScale = localScale2;
				animator.beginAnim(animData.GetAnimation("idle"), null);
			}
			vec = vec2;
			break;
		case ThrowState.exit:
			// Moving and jumping after a throw are each blocked until their own number of exit
			// sprites has played. Jumping leaves the ability at once instead of waiting for the
			// exit animation.
			if (animator.getNumberOfPassedSprites() > framesBeforeYouCanMoveAfterThrowing)
			{
				vec = vec2;
			}
			if (animator.getNumberOfPassedSprites() > framesBeforeYouCanJumpAfterThrowing && player.jumpButton_PressedThisFrame())
			{
				physics.Jump();
				ExitAbility(new AbilityExitInfo
				{
					isGrounded = false
				});
				return;
			}
			break;
		}
		// In a corner of a small platform, the move speed factor is the platform radius times
		// playerRadiusHack, capped at 10 and divided by 10, so it lies between 0 and 1. For
		// example, a radius of 4 with the hack set to 1 gives 0.4.
		Fix right = Fix.One;
		if (physics.getAttachedGround() != null && !physics.getAttachedGround().IsDestroyed && physics.getAttachedGround().inCorner(body.position))
		{
			// Rounded radius. Because it is capped at 10 and divided by 10, the factor is never
			// above 1.
			right = Fix.Min(physics.getAttachedGround().rr.radius * playerRadiusHack, (Fix)10L) / (Fix)10L;
		}
		physics.MachoMove(vec, SimDeltaTime, right);
	}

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
		// The velocity is saved before SyncPhysicsTo and written back after it, so syncing does
		// not lose the momentum the player carried in.
		Vec2 selfImposedVelocity = playerInfo.selfImposedVelocity;
		physics.SyncPhysicsTo(playerInfo);
		hurtbox.UpdatePhysicsPositions();
		body.selfImposedVelocity = selfImposedVelocity;
		state = ThrowState.enter;
		player.InMachoThrow = true;
		slimeTrail.material = player.Color;
        boulderDummy.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = null;
        boulderDummy.transform.GetChild(0).localScale = Vector3.one;
		StickyRoundedRectangle stickyRoundedRectangle = physics.getAttachedGround();
		if (stickyRoundedRectangle != null)
		{
			boulderType = stickyRoundedRectangle.platformType;
			createdPlatfromColor = stickyRoundedRectangle.GetComponent<SpriteRenderer>().color;
			// The platform type indexes both the boulder sprites and the smoke colours, so both
			// lists must cover every PlatformType value.
			boulderDummy.sprite = boulders.sprites[(int)boulderType].sprite;
			boulderDummy.color = createdPlatfromColor;
		}
		isGrabbingDirt = false;
		// Standing on a boulder while grabbing it damps that boulder's spin by
		// angVelMultiplierOnGround01.
		StickyRoundedRectangle groundedRR = physics.getAttachedGround();
		if ((bool)groundedRR && !groundedRR.IsDestroyed && groundedRR.CompareTag("boulder"))
		{
			groundedRR.rr.angularVelocity *= angVelMultiplierOnGround01;
		}
		// The enter, grab, pickup and idle chain runs through animation callbacks. The boulder
		// only exists as a physics object once pickup ends. Before that, only the sprite dummy is
		// shown.
		animator.beginAnimThenDoAction(animData.GetAnimation("enter"), delegate
		{
			GameObject gameObject = FixTransform.InstantiateFixed(smokeEffectPrefab.gameObject, body.position - body.up * physics.radius, body.rotation);
			smokeEffect = gameObject.GetComponent<SpriteRenderer>();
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
		facingRight = playerInfo.isFacingRight;
		float num = (facingRight ? 1 : (-1));
		base.transform.localScale = new Vector3(Mathf.Abs(base.transform.localScale.x) * num, base.transform.localScale.y, base.transform.localScale.z);
		UpdateDirection(player.AimVector());
	}

	private void pickUpNearbyAttachables(StickyRoundedRectangle srr)
	{
		srr.UpdateBounds();
		Fix fix = srr.Circumference();
		GameObject gameObject = null;
		Fix right = Fix.MaxValue;
		for (int i = 0; i < srr.transform.childCount; i++)
		{
			GameObject gameObject2 = srr.transform.GetChild(i).gameObject;
			if (gameObject2.layer != LayerMask.NameToLayer("LethalTerrain") && gameObject2.layer != LayerMask.NameToLayer("NonLethalTerrain"))
			{
				continue;
			}
			// Platform positions are fractions of the perimeter that wrap around, so the distance
			// takes the shorter way round. For example, 0.95 and 0.05 give 0.9, reduced to 0.1;
			// multiplied by the circumference it is compared with maxDistToPickupAttachable.
			Fix a = Fix.Abs(gameObject2.GetComponent<IPlatformAttachable>().LocalPlatformPosition - physics.LocalPlatformPos);
			a = Fix.Min(a, Fix.One - a);
			if (a * fix < maxDistToPickupAttachable && a < right)
			{
				right = a;
				gameObject = gameObject2;
			}
		}
		// Ropes are searched after the terrain children, using the same closest-distance bound, so
		// a rope wins only when it is nearer than the best attachable found so far.
		int num = LayerMask.NameToLayer("Rope");
		pickedUpRope = false;
		for (int j = 0; j < Updater.updatables.Count; j++)
		{
			if (Updater.updatables[j].gameObject.layer != num)
			{
				continue;
			}
			RopeAttachment component = Updater.updatables[j].GetComponent<RopeAttachment>();
			if (!(component != null) || !component.IsPlatformAttachment())
			{
				continue;
			}
			StickyRoundedRectangle platformParent = component.GetPlatformParent();
			StickyRoundedRectangle stickyRoundedRectangle = physics.getAttachedGround();
			// A rope counts only if its platform parent shares the HierarchyNumber of the ground
			// the player stands on.
			if (stickyRoundedRectangle == null || stickyRoundedRectangle.IsDestroyed || platformParent == null || platformParent.IsDestroyed || platformParent.HierarchyNumber != stickyRoundedRectangle.HierarchyNumber)
			{
				continue;
			}
			Fix a2 = Fix.Abs(component.LocalPlatformPosition - physics.LocalPlatformPos);
			a2 = Fix.Min(a2, Fix.One - a2);
			if (a2 * fix < maxDistToPickupAttachable && a2 < right)
			{
				right = a2;
				gameObject = component.gameObject;
				pickedUpRope = true;
			}
		}
		// A chosen rope is only remembered here. It stays in the scene and is re-attached when the
		// boulder spawns, unlike terrain attachables, which are detached, hidden and mirrored on
		// the dummy.
		if (pickedUpRope)
		{
			pickedupAttachable = gameObject;
			return;
		}
		if (gameObject != null)
		{
			pickedupAttachable = gameObject;
			SimpleSparkNode component2 = gameObject.GetComponent<SimpleSparkNode>();
			SpikeAttack component3 = gameObject.GetComponent<SpikeAttack>();
			RocketEngine component4 = gameObject.GetComponent<RocketEngine>();
			// The attachable is unparented and deactivated before its collider is removed from the
			// platform's composite body, so it does not shrink or get destroyed along with the
			// ground.
			pickedupAttachable.transform.parent = null;
			pickedupAttachable.SetActive(value: false);
            pickedupAttachable.GetComponent<FixTransform>().startScale = Vector3.one;
			if ((bool)component2)
			{
				int instanceID = gameObject.GetComponent<DPhysicsCircle>().GetPhysicsParent().instanceId;
				CompositeBody compositeParent = DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(instanceID)].compositeParent;
				DetPhysics.Get().RemoveCircleFromComposite(instanceID, compositeParent);
			}
			else if ((bool)component3)
			{
				int instanceID2 = gameObject.GetComponent<DPhysicsBox>().GetPhysicsParent().instanceId;
				CompositeBody compositeParent2 = DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(instanceID2)].compositeParent;
				DetPhysics.Get().RemoveBoxFromComposite(instanceID2, compositeParent2);
			}
			else if ((bool)component4)
			{
				int instanceID3 = gameObject.GetComponent<DPhysicsBox>().GetPhysicsParent().instanceId;
				CompositeBody compositeParent3 = DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(instanceID3)].compositeParent;
				DetPhysics.Get().RemoveBoxFromComposite(instanceID3, compositeParent3);
			}
			Transform child = boulderDummy.transform.GetChild(0);
			child.GetComponent<SpriteRenderer>().sprite = pickedupAttachable.GetComponent<SpriteRenderer>().sprite;
			// The dummy child sits under the player's transform, so the player's scale is divided
			// out to keep the attachable at its own world size.
			child.localScale = (float)pickedupAttachable.GetComponent<FixTransform>().Scale / base.transform.localScale.y * Vector3.one;
			if ((bool)component2)
			{
				child.transform.rotation = base.transform.rotation;
				child.localPosition = new Vector3(0f, 2.5f + (float)pickedupAttachable.GetComponent<IPlatformAttachable>().SurfaceOffset / base.transform.localScale.y, 1f);
			}
			else if ((bool)component3)
			{
				child.transform.rotation = Quaternion.Euler(0f, 0f, 180f) * base.transform.rotation;
				child.localPosition = new Vector3(0f, 1.05f + (float)pickedupAttachable.GetComponent<IPlatformAttachable>().SurfaceOffset / base.transform.localScale.y, 1f);
			}
			else if ((bool)component4)
			{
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
		StickyRoundedRectangle stickyRoundedRectangle = physics.getAttachedGround();
		if (stickyRoundedRectangle != null && !stickyRoundedRectangle.IsDestroyed)
		{
			Fix fix = stickyRoundedRectangle.rr.PlatformArea();
			// The shrink rate is divided by the platform area, so large platforms lose a smaller
			// fraction per step. Once the scale reaches MinScale, the platform is destroyed and
			// not clamped.
			stickyRoundedRectangle.rr.Scale -= stickyRoundedRectangle.rr.Scale * deltaTime * scaleReductionOnGroundPlatform / fix;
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
		SimpleSparkNode component = pickedupAttachable.GetComponent<SimpleSparkNode>();
		SpikeAttack component2 = pickedupAttachable.GetComponent<SpikeAttack>();
		RocketEngine component3 = pickedupAttachable.GetComponent<RocketEngine>();
		RopeAttachment component4 = pickedupAttachable.GetComponent<RopeAttachment>();
		pickedupAttachable.gameObject.SetActive(value: true);
		// A rope is re-attached at the middle of the boulder's perimeter, then the first half of
		// its segments is shifted by the same offset as the attachment point, so the attached end
		// moves without stretching the rope across the gap.
		if ((bool)component4)
		{
			Vec2 position = component4.GetComponent<FixTransform>().position - body.up * (Fix)100L;
			Vec2 position2 = component4.GetFixTrans().position;
			boulderSrr.UpdateBounds();
			component4.AttachToPlatform(position, boulderSrr, component4.GetInitializedRopeBody(), component4.topAttachment);
			component4.LocalPlatformPosition = Fix.One / (Fix)2L;
			component4.RepositionOnParent();
			Vec2 position3 = component4.GetFixTrans().position;
			RopeBody initializedRopeBody = component4.GetInitializedRopeBody();
			Vec2 vec = position3 - position2;
			for (int i = 0; i < initializedRopeBody.segmentCount / 2; i++)
			{
				initializedRopeBody.segment[i] += vec;
			}
			// Setting previous positions equal to current ones removes the jump from the
			// Verlet-style step, so the shift does not turn into rope velocity.
			for (int j = 0; j < initializedRopeBody.segmentCount; j++)
			{
				initializedRopeBody.segmentPrev[j] = initializedRopeBody.segment[j];
			}
			DetPhysics.Get().SimulateRope(initializedRopeBody, null);
		}
		else if ((bool)component)
		{
			component.transform.parent = boulderSrr.transform;
			FixTransform component5 = component.GetComponent<FixTransform>();
			Fix scale = component5.Scale;
			component5.rotation = Fix.Zero;
			int key = DetPhysics.Get().circles.ColliderIndex(component.gameObject.GetInstanceID());
			DetPhysics.Get().circles.physicsBodies[key].orientation = Fix.Zero;
			component.Initialize(component.GetPlayerId(), component.childNode, component.SurfaceOffset / scale, Fix.Zero, boulderSrr, scale, skipInit: true);
		}
		else if ((bool)component2)
		{
			component2.transform.parent = boulderSrr.transform;
			FixTransform component6 = component2.GetComponent<FixTransform>();
			Fix scale2 = component6.Scale;
			component6.rotation = boulderSrr.GetGroundBody().rotation + Fix.Pi;
			component2.Initialize(component6.position - component6.up * (Fix)1000L, component2.SurfaceOffset / scale2, boulderSrr, scale2, init: true, init2: true);
		}
		else if ((bool)component3)
		{
			component3.transform.parent = boulderSrr.transform;
			FixTransform component7 = component3.GetComponent<FixTransform>();
			Fix scale3 = component7.Scale;
			component7.rotation = boulderSrr.GetGroundBody().rotation + Fix.PiOver2 + (facingRight ? Fix.Zero : Fix.Pi);
			int key2 = DetPhysics.Get().boxes.ColliderIndex(component3.gameObject.GetInstanceID());
			DetPhysics.Get().boxes.physicsBodies[key2].orientation = component7.rotation;
			component3.RocketEngineInit(boulderSrr, component3.SurfaceOffset / scale3, component7.position + component7.up * (Fix)1000L, scale3, component3.ownerId, true, true);
		}
	}

	private void SpawnBoulder()
	{
		Vec2 position = heldPos();
		heldBoulder = FixTransform.InstantiateFixed(boulderPrefab, position);
		heldBoulder.hitbox.position = heldPos();
		StickyRoundedRectangle component = heldBoulder.GetComponent<StickyRoundedRectangle>();
		component.platformType = boulderType;
		SpriteRenderer component2 = heldBoulder.GetComponent<SpriteRenderer>();
		component2.sprite = boulderDummy.sprite;
		component2.color = boulderDummy.color;
		heldBoulder.hitbox.Scale = body.fixtrans.Scale;
		ringBuffer.Add(heldBoulder);
		heldBoulder.hitbox.ManualInit();
		attachPickupedAttachableToBoulder(component);
	}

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
			// Scale is set again after ManualInit, which may reset it during initialization.
			dPhysicsRoundedRect.Scale = body.fixtrans.Scale;
			StickyRoundedRectangle component = dPhysicsRoundedRect.GetComponent<StickyRoundedRectangle>();
			component.platformType = boulderType;
			SpriteRenderer component2 = dPhysicsRoundedRect.GetComponent<SpriteRenderer>();
			component2.sprite = boulderDummy.sprite;
			component2.color = boulderDummy.color;
			attachPickupedAttachableToBoulder(component);
		}
		else
		{
			boulder = heldBoulder;
			dPhysicsRoundedRect = heldBoulder?.hitbox;
		}
		// A charged throw with no live held boulder, for example one that was dropped or
		// destroyed, just skips the throw.
		if (boulder == null || !boulder.isActiveAndEnabled)
		{
			return;
		}
		boulder.Drop();
		AudioManager.Get().Play("throwBoulder");
		Vec2 vec = (quickThrow ? Vec2.right : Vec2.NormalizedSafe(minThrowVector));
		Vec2 vec2 = player.AimVector();
		// With no aim input, the throw goes forward along the ground in the direction the player
		// faces.
		if (vec2 == Vec2.zero)
		{
			vec2 = body.right * (facingRight ? Fix.One : (-Fix.One));
		}
		if (Vec2.Dot(body.up, vec2) < Vec2.Dot(vec, Vec2.up))
		{
			if (Vec2.Dot(body.right, vec2) < Fix.Zero)
			{
				vec.x *= -Fix.One;
				vec2 = Vec2.ComplexMul(vec, body.right);
			}
			else
			{
				vec2 = Vec2.ComplexMul(vec, body.right);
			}
		}
		// The quick throw grows stronger with each pickup sprite already played. For example, with
		// quickThrowStr 5, quickThrowChargeScaling 1 and 3 sprites, the strength is 8. The charged
		// throw always uses throwSpeed.
		Fix right = (quickThrow ? (quickThrowStr + (Fix)(long)animator.getNumberOfPassedSprites() * quickThrowChargeScaling) : throwSpeed);
		// The scale bonus is (scale + p - 1) / p, which equals 1 at scale 1. A larger p makes it
		// depend less on scale. For example, with p 2 and scale 3, the bonus is 2.
		Fix fix = (hurtbox.Scale + (proportionOfExtraStrFromScale - Fix.One)) / proportionOfExtraStrFromScale;
		// Multiplying by inverseMass makes the result a velocity for the given impulse-like
		// strength.
		dPhysicsRoundedRect.velocity = vec2 * right * fix * dPhysicsRoundedRect.inverseMass;
		dPhysicsRoundedRect.angularVelocity = ((!facingRight) ? rotationVelOnThrow : (-rotationVelOnThrow));
		boulderDummy.gameObject.SetActive(value: false);
		heldBoulder = null;
	}

	private void OnDrawGizmos()
	{
		Vec2 lhs = Vec2.NormalizedSafe(minThrowVector);
		if (player != null)
		{
			Vec2 rhs = player.AimVector();
			if (Vec2.Dot(body.up, rhs) < Vec2.Dot(lhs, Vec2.up))
			{
				if (Vec2.Dot(body.right, rhs) < Fix.Zero)
				{
					lhs.x *= -Fix.One;
					rhs = Vec2.ComplexMul(lhs, body.right);
				}
				else
				{
					rhs = Vec2.ComplexMul(lhs, body.right);
				}
			}
			UnityEngine.Debug.DrawLine((Vector3)heldPos(), (Vector3)heldPos() + (Vector3)rhs * 10f);
		}
		for (int i = 0; i < dummyPositionsPrepareThrow.Length; i++)
		{
			Gizmos.DrawWireSphere(base.transform.position + (Vector3)dummyPositionsPrepareThrow[i], 1.5f);
		}
	}

	private Vec2 firePos()
	{
		Vec2 lhs = projectileSpawnPos * body.fixtrans.Scale;
		lhs.x = (facingRight ? lhs.x : (-lhs.x));
		return body.position + Vec2.ComplexMul(body.right, lhs);
	}

	private Vec2 quickThrowFirePos()
	{
		int numberOfPassedSprites = animator.getNumberOfPassedSprites();
		Vec2 lhs = projectileSpawnPos_low * body.fixtrans.Scale;
		// Early in the quick throw, the boulder spawns low, at projectileSpawnPos_low. Later it
		// spawns at the current hand position. That position is not multiplied by scale here.
		if (numberOfPassedSprites > spritesBeforeWeSwapToDummyPosition)
		{
			lhs = currentDummyPos;
		}
		lhs.x = (facingRight ? lhs.x : (-lhs.x));
		return body.position + Vec2.ComplexMul(body.right, lhs);
	}

	private Vec2 heldPos()
	{
		Vec2 vec = currentDummyPos * body.fixtrans.Scale;
		vec.x = (facingRight ? vec.x : (-vec.x));
		if (heldBoulder != null)
		{
			// When a boulder is held, the hold point is raised to allow for its extra size and for
			// the longer reach of a scaled player, so the boulder rests on the hands and not
			// inside the body.
			vec.y += boulderPrefab.hitbox.radius * (heldBoulder.hitbox.Scale - Fix.One) + distfromGroundToHands * (body.fixtrans.Scale - Fix.One);
		}
		return body.position + Vec2.ComplexMul(body.right, vec);
	}

	public void ExitAbility(AbilityExitInfo exitInfo)
	{
		if (heldBoulder != null)
		{
			heldBoulder.Drop();
		}
		player.InMachoThrow = false;
		// The body rotation is reset and the exit info is filled after any held boulder has been
		// dropped, so the next ability starts from this state.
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
		UpdateDirection(player.InputVector());
		ability.ExitAbility(exitInfo);
	}

	public void OnScaleChanged(Fix scaleMultiplier)
	{
	}
}
