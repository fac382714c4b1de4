/*
 * Runs the grenade-throw ability form. OnEnterAbility picks a grounded or aerial throw, places a
 * dummy grenade and plays an enter animation; when it finishes, the real grenade is spawned at the
 * dummy's last position and the loop state begins. Each UpdateSim aims from the stick, keeps the
 * held grenade at the hand, and records how long the ability button was held once it is released.
 * When both loop and release hold, Fire launches the grenade with force scaled by that hold time
 * and pushes the player back. An exit animation then calls ExitAbility, which fills the exit info
 * and passes it to Ability.ExitAbility.
 */
using UnityEngine;

using Facepunch.Steamworks;

using BoplFixedMath;

using Math = System.Math;
using Random = System.Random;




[RequireComponent(typeof(Ability))]
public class ThrowItem2: MonoUpdatable, IAbilityComponent
{
	public AnimationData animData;

	/// <summary>
	/// Multiplied by the body scale before being given to the grenade as the delay until it may
	/// hurt its owner.
	/// </summary>
	public Fix DisableGrenadeHitBoxTime = 0.1f;
	public Fix maxThrowForce = 30;
	public Fix minThrowForce = 5;
	/// <summary>
	/// Hold time times this value, clamped to 0..1, picks the throw force; with 1, a 0.5 s hold
	/// gives halfway between 5 and 30, which is 17.5.
	/// </summary>
	public Fix ThrowForceGainSpeed = 1;
	public Fix minIndicatorSize = 0.3f;
	public Fix maxIndicatorSize = 0.9f;
	public Fix maxSlowMoSpeed = 9;
	public Fix knockback = 10;
	public Fix adjustRotationTime = 1;

	///<summary> Item to throw. </summary>
	public BoplBody ItemPrefab;
	///<summary> Position on the player sprite that the item is thrown from (aerial animation). </summary>
	public Vec2 aThrowPosition;
	///<summary> Position on the player sprite that the item is thrown from (grounded animation). </summary>
	public Vec2 gThrowPosition;

	private PlayerInfo playerInfo;
	private Player player;

	private GameObject dummy;
	private GameObject aimIndicator;

	private bool hasFired;

	private SpriteAnimator animator;
	private SpriteRenderer spriteRen;
	private PlayerBody body;
	private Ability ability;
	private PlayerPhysics physics;
	private DPhysicsBox hurtbox;

	/// <summary>
	/// The positions a dummy would be equipped with a grenade after a grounded animation plays.
	/// Animation goes from index 0 -> N;
	/// </summary>
	public Vec2[] groundedDummyPositions;
	/// <summary>
	/// The positions a dummy would be equipped with a grenade after an aerial animation plays.
	/// Animation goes from index 0 -> N;
	/// </summary>
	public Vec2[] airealDummyPositions;


	public bool showAirealGizmoPositions = true;

	public int maxEffectsSpawnedFromGrenades;

	public RingBuffer<MonoUpdatable> effectBuffer;

	// state data

	private bool isGroundedThrow;
	private bool isInLoop;
	private Grenade grenade;
	private BoplBody grenadeBody;

	private RingBuffer<Grenade> grenadeBuffer;
	private Vec2 exitVelocity;

	private Fix timePassed;
	private Vec2 dir;
	// one frame after Fire
	private Fix timeSinceFired;

	/// <summary>
	/// Snapshot of timePassed at the tick the button was first seen released; it fixes both the
	/// throw force and the final indicator size.
	/// </summary>
	private Fix FireInputTimeStamp;
	private bool hasInputtedFire;

	public bool isExplosiveGrenade;

	public void OnScaleChanged(Fix scaleMultiplier)
	{
		if (grenadeBody != null)
		{
			// Keeps a held grenade in proportion when the player's scale changes during the
			// ability.
			grenadeBody.Scale *= scaleMultiplier;
		}
	}



	public override void Init(){ }
	private void Awake()
	{
		Updater.RegisterUpdatable(this);

		animator = GetComponent<SpriteAnimator>();
		spriteRen = GetComponent<SpriteRenderer>();
		body = GetComponent<PlayerBody>();
		ability = GetComponent<Ability>();
		physics = GetComponent<PlayerPhysics>();
		hurtbox = GetComponent<DPhysicsBox>();

		// Child order matters: child 0 must be the aim indicator and child 1 the dummy.
		aimIndicator = transform.GetChild(0).gameObject;
		dummy = transform.GetChild(1).gameObject;

		effectBuffer = new RingBuffer<MonoUpdatable>(maxEffectsSpawnedFromGrenades, true);
	}

	public void OnEnterAbility()
	{
		dir = Vec2.up;

		exitVelocity = Vec2.zero;

		playerInfo = ability.GetPlayerInfo();
		player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);

		spriteRen.material = playerInfo.playerMaterial;


		physics.SyncPhysicsTo(playerInfo);
		hurtbox.UpdatePhysicsPositions();

		isInLoop = false;

		hasInputtedFire = false;

		// Facing right gives a negative x scale; the rest of the class reads localScale.x < 0 as
		// facing right, for example in ExitAbility.
		int facingSign = playerInfo.isFacingRight ? -1 : 1;
		transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * facingSign, transform.localScale.y, transform.localScale.z);

		// reset data
		timePassed = 0;
		timeSinceFired = 0;

		dummy.SetActive(true);

		aimIndicator.SetActive(true);

		transform.rotation = Quaternion.identity;

		if (physics.IsGrounded())
		{
			// A grounded throw stops the player in place and, in UpdateSim, ends the ability at
			// once if the player leaves the ground.
			body.selfImposedVelocity = Vec2.zero;

			dummy.transform.localPosition = (Vector3)groundedDummyPositions[0];

			animator.beginAnimThenDoAction(animData.GetAnimation("gEnter"), OnGroundedEnter);

			isGroundedThrow = true;
		}
		else
		{
			// In the air, gravity drops to 0.03 and velocity to 10 percent, which makes the player
			// hang while aiming; Fire restores gravity to 1.
			physics.gravity_modifier = 0.03f;
			body.selfImposedVelocity = playerInfo.selfImposedVelocity * 0.1f;

			dummy.transform.localPosition = (Vector3)airealDummyPositions[0];


			animator.beginAnimThenDoAction(animData.GetAnimation("aEnter"), OnAirealEnter);

			isGroundedThrow = false;
		}

		hasFired = false;
	}
	private void OnAirealEnter()
	{
		animator.beginAnimation(animData.GetAnimation("aLoop"));

		// The grenade only exists once the enter animation is over; SpawnGrenade hides the dummy
		// that stood in for it.
		SpawnGrenade(dummyPos());

		isInLoop = true;
	}
	private void OnGroundedEnter()
	{
		animator.beginAnimation(animData.GetAnimation("gLoop"));
		SpawnGrenade(dummyPos());

		isInLoop = true;
	}
	private void SpawnGrenade(Vec2 pos)
	{
		grenadeBody = FixTransform.InstantiateFixed<BoplBody>(ItemPrefab, pos, body.rotation);
		grenadeBody.Scale = player.Scale;

		var item = grenadeBody.GetComponent<Item>();

		item.OwnerId = playerInfo.playerId;

		grenade = item.GetComponent<Grenade>();
		grenade.Initialize(this);
		// While held, the grenade does not detonate on its owner.
		grenade.DetonatesOnOwner = false;

		dummy.SetActive(false);
	}

	public void ExitAbility(AbilityExitInfo exitInfo)
	{
		// Exiting before Fire drops the held grenade: the delayed owner hitbox is enabled, the
		// grenade is marked thrown and, if its circle hitbox is alive, it gets an upward impulse
		// of minThrowForce times body scale.
		if (grenade != null && !hasFired)
		{
			// turn on hitbox
			grenade.DelayedEnableHurtOwner(DisableGrenadeHitBoxTime * body.fixtrans.Scale);
			grenade.hasBeenThrown = true;

			var throwForce = minThrowForce;

			var hitbox = grenadeBody?.GetComponent<DPhysicsCircle>();
			if (hitbox != null && !hitbox.IsDestroyed)
			{
				if (!hitbox.initHasBeenCalled)
				{
					hitbox.ManualInit();
				}
				grenadeBody?.AddForce(body.fixtrans.Scale * throwForce * Vec2.up, ForceMode2D.Impulse);
			}
		}

		// Cleared so that later OnScaleChanged calls and the next entry do not touch this grenade.
		grenade = null;
		grenadeBody = null;

		exitInfo.selfImposedVelocity = body.selfImposedVelocity;
		exitInfo.externalVelocity = body.externalVelocity;
		exitInfo.isFacingRight = transform.localScale.x < 0;

		exitInfo.position = body.position;
		exitInfo.groundedSpeed = physics.groundedSpeed;

		exitInfo.isGrounded = physics.IsGrounded();
		// Landing is reported whenever the player ends the ability on the ground.
		exitInfo.justlanded = exitInfo.isGrounded;
		exitInfo.currentlyAttachedGround = physics.getAttachedGround();
		exitInfo.lastSprite = spriteRen.sprite;
		exitInfo.groundedLocalPosition = physics.LocalPlatformPos;

		exitInfo.radius = physics.radius;

		ability.ExitAbility(exitInfo);
	}
	private void ExitAbility()
	{
		// Passes a default exit info; this overload is the one given to the exit animations and
		// used for early exits in UpdateSim.
		ExitAbility(default);
	}



	private void Fire()
	{
		dummy.SetActive(false);
		aimIndicator.SetActive(false);

		var finalDir = dir;

		// flip grenade spawn pos sideways, as dummyPos does
		var throwPosition = isGroundedThrow ? gThrowPosition : aThrowPosition;
		// The throw offset is mirrored by facing, scaled by player scale, rotated by the body
		// rotation and added to the position; throwPosition (1, 2) at scale 1, zero rotation and
		// facing right gives an offset of (-1, 2).
		var grenadeSpawnPosition = body.position + Vec2.ComplexMul(new Vec2(body.rotation), player.Scale * new Vec2(throwPosition.x * (transform.localScale.x < 0 ? -1 : 1), throwPosition.y));

		
		// With no grenade or an already thrown one, Fire only applies knockback and restores
		// gravity, without launching anything.
		if (grenade != null && !grenade.hasBeenThrown)
		{
			grenade.DelayedEnableHurtOwner(DisableGrenadeHitBoxTime * Fix.Max(body.fixtrans.Scale, Fix.One));

			// probably redundant since in "aerial animation", it is force initialized
			grenadeBody.GetComponent<DPhysicsCircle>().ManualInit();

			grenadeBody.position = grenadeSpawnPosition;


			grenade.hasBeenThrown = true;
		}
		else
		{
			physics.gravity_modifier = 1;
			hasFired = true;
			timeSinceFired = 0;

			body.selfImposedVelocity -= knockback * finalDir;

			return;
		}

		grenadeBody.UpdateSim(Fix.Zero);

		// Uses the hold time frozen at release, not the current timePassed, so time spent in the
		// enter animation after releasing adds no force.
		var timingScalar = Fix.Lerp(minThrowForce, maxThrowForce, Fix.Clamp01(FireInputTimeStamp * (ThrowForceGainSpeed)));

		grenadeBody.AddForce(body.fixtrans.Scale * timingScalar * finalDir, ForceMode2D.Impulse);

		timeSinceFired = 0;

		// do not make physics too "unpredictable"
		body.selfImposedVelocity -= knockback * finalDir;

		physics.gravity_modifier = 1;

		hasFired = true;

		AudioManager.Get().Play("throwSmallItem");
	}



	private void OldUpdate(Fix simDeltaTime)
	{
		// if not fired
		if (!hasInputtedFire)
		{
			// Facing and aim change only while the button is still held; aim magnitudes at or
			// below the dead zone keep the previous direction.
			Vec2 lastAim = player.AimVector();

			if (Vec2.Magnitude(lastAim) > Constants.DEADZONE)
			{

				// self -grounded and scale for globally updating the facing direction of the player
				if (physics.IsGrounded())
				{
					// negative when char is pointing against the slope -> right direction
					Fix groundMoveSign = Vec2.Cross(physics.getAttachedGround().currentNormal(body), Vec2.NormalizedSafe(lastAim));

					transform.localScale = new Vector3((Fix.Sign2(groundMoveSign)) * Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
				}
				else
				{
					transform.localScale = new Vector3(Fix.Sign2(-lastAim.x) * Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
				}
			}
			// yes, this is not an else case
			if (Vec2.Magnitude(lastAim) > Constants.DEADZONE)
			{
				dir = lastAim;
				aimIndicator.transform.rotation = Quaternion.FromToRotation((Vector2)Vec2.up, (Vector2)lastAim);
			}
		}

		// dummy behavior
		if (grenade == null)
		{
			var anim = physics.IsGrounded() ? groundedDummyPositions : airealDummyPositions;
			// The dummy follows the animation frame by frame through the position table; once in
			// the loop it is pinned to the table's last entry.
			var passedSprites = animator.getNumberOfPassedSprites() - 1;

			if (isInLoop)
			{
				passedSprites = anim.Length - 1;
			}

			if (passedSprites < anim.Length)
			{
				dummy.transform.localPosition = (Vector3)anim[passedSprites];
			}
			
			dummy.transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x), 1, 1);
		}
		else
		{
			if (!hasFired && !grenade.hasBeenThrown)
			{
				// Until it is thrown, the held grenade is moved to the hand position every tick.
				grenadeBody.position = dummyPos();
			}
		}
	}
	private Vec2 dummyPos()
	{
		// Uses the last entry of the grounded or aerial table, scaled by player scale, mirrored by
		// facing and rotated by the body rotation, the same transform Fire applies to the throw
		// position.
		Vec2 dist = physics.IsGrounded() ? (player.Scale*groundedDummyPositions[groundedDummyPositions.Length - 1]) : (player.Scale*airealDummyPositions[airealDummyPositions.Length - 1]);

		dist.x *= transform.localScale.x < 0 ? -Fix.One : Fix.One;

		return Vec2.ComplexMul(new Vec2(body.rotation), dist) + body.position;
	}


	public override void UpdateSim(Fix simDeltaTime)
	{
		OldUpdate(simDeltaTime);

		// instant exit if grounded on throw and the player jumped / floats away from the ground
		if (isGroundedThrow && !physics.IsGrounded())
		{
			ExitAbility();
			return;
		}


		// The first tick without the button down counts as release; if that happens during the
		// enter animation, Fire waits until the loop starts.
		if (!hasInputtedFire && !player.AbilityButtonIsDown(playerInfo.AbilityButtonUsedIndex012))
		{
			hasInputtedFire = true;
			FireInputTimeStamp = timePassed;
		}

		if (isInLoop && hasInputtedFire)
		{
			isInLoop = false;
			
			Fire();

			if (isGroundedThrow)
			{
				animator.beginAnimThenDoAction(animData.GetAnimation("gExit"), ExitAbility);
			}
			else
			{
				animator.beginAnimThenDoAction(animData.GetAnimation("aExit"), ExitAbility);
			}
		}

		// update timeSinceFired
		if (hasFired)
		{
			timeSinceFired += GameTime.FixedDeltaTime(player.Id, simDeltaTime);
		}

		// The achievement needs the grenade still held and unfired, its self-destruct delay
		// between 0 and 0.02, a local player and an explosive grenade.
		if (!hasFired && grenade != null && !grenade.IsDestroyed && grenade.selfDestructDelay <= (Fix)0.02 && grenade.selfDestructDelay >= 0 && player.IsLocalPlayer && isExplosiveGrenade)
		{
			AchievementHandler.TryAwardAchievement(AchievementHandler.AchievementEnum.HoldAGrenadeUntilItExplodes);
		}

		timePassed += GameTime.FixedDeltaTime(player.Id, simDeltaTime);
		// The indicator grows with hold time and freezes at the release value, matching the force
		// Fire will use.
		Fix time = Fix.Clamp01((hasInputtedFire ? FireInputTimeStamp : timePassed) * (ThrowForceGainSpeed));
		
		Fix indicatorSize = Fix.Lerp(minIndicatorSize, maxIndicatorSize, time);
		
		aimIndicator.transform.localScale = new Vector3((float)indicatorSize, (float)indicatorSize, 1);
		
		if (!physics.IsGrounded())
		{
			physics.AddGravityFactor();
			if (!hasFired)
			{
				// Before firing, airborne speed is capped at maxSlowMoSpeed; a speed of 12 with
				// the default 9 is scaled down to 9 keeping its direction.
				if (Vec2.Magnitude(body.selfImposedVelocity) > maxSlowMoSpeed)
				{
					body.selfImposedVelocity = Vec2.Normalized(body.selfImposedVelocity) * maxSlowMoSpeed;
				}
			}
			else
			{
				Vec2 oldVel = body.selfImposedVelocity;

				Fix input = player.HorizontalAxis();
				physics.AirealMovement(input, simDeltaTime);

				Vec2 newVel = body.selfImposedVelocity;

				// After firing, air control takes only 60 percent of each tick's velocity change.
				body.selfImposedVelocity = Vec2.Lerp(oldVel, newVel, 0.6f);
			}
			if (physics.VelocityBasedRaycasts(true, simDeltaTime))
			{
				// A raycast hit while airborne, such as landing, ends the ability immediately.
				ExitAbility();
				return;
			}
		}
		else
		{
			physics.Move(Vec2.zero, simDeltaTime, true);
		}
	}


	private void OnDrawGizmosSelected()
	{
		// full animation -> position 
		
		if (showAirealGizmoPositions)
		{
			Gizmos.DrawWireSphere(transform.position + transform.rotation * (Vector3)aThrowPosition, 0.2f);
			
			
			for (var i = 0; i < airealDummyPositions.Length; i ++)
			{
				Gizmos.DrawWireSphere(transform.position + transform.rotation * (Vector3) airealDummyPositions[i], 0.5f);
			}
		}
		else
		{
			Gizmos.DrawWireSphere(transform.position + transform.rotation * (Vector3)gThrowPosition, 0.2f);
			
			
			for (var i = 0; i < groundedDummyPositions.Length; i ++)
			{
				Gizmos.DrawWireSphere(transform.position + transform.rotation * (Vector3) groundedDummyPositions[i], 0.5f);
			}
		}
	}
}
