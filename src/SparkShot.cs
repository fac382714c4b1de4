/*
 * A player ability that launches a spark projectile and steers it toward the aim while the ability
 * button is held. OnEnterAbility copies the player's state, faces the sprite and starts the enter
 * animation; its end calls Fire, which spawns the projectile and then moves to Idle. Each
 * UpdateSim exits on button release, with the idle animation leading to Finish. It also exits at
 * once on landing or on losing the ground, and otherwise turns the projectile at a fixed angular
 * speed while picking left, right or idle pose animations. Every exit clears player.InSparkShot
 * and passes AbilityExitInfo to Ability.ExitAbility.
 */
using System;
using System.Runtime.CompilerServices;
using BoplFixedMath;
using UnityEngine;

public class SparkShot : MonoUpdatable, IAbilityComponent
{
	/// <summary>
	/// InTransition blocks new pose changes until the animation callback sets the target state.
	/// Exit stops steering and prevents a second release exit.
	/// </summary>
	public enum State
	{
		Enter,
		Idle,
		Right,
		Left,
		InTransition,
		Exit
	}

	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		this.chargeTime = Fix.Zero;
		this.animator = base.GetComponent<SpriteAnimator>();
		this.spriteRen = base.GetComponent<SpriteRenderer>();
		this.body = base.GetComponent<PlayerBody>();
		this.ability = base.GetComponent<Ability>();
		this.physics = base.GetComponent<PlayerPhysics>();
		this.hurtbox = base.GetComponent<DPhysicsBox>();
	}

	public void OnScaleChanged(Fix scaleMultiplier)
	{
	}

	/// <summary>
	/// Only an airborne entry carries over the player's velocities.
	/// </summary>
	public void OnEnterAbility()
	{
		this.playerInfo = this.ability.GetPlayerInfo();
		this.player = PlayerHandler.Get().GetPlayer(this.playerInfo.playerId);
		this.spriteRen.material = this.playerInfo.playerMaterial;
		this.physics.SyncPhysicsTo(this.playerInfo);
		this.hurtbox.UpdatePhysicsPositions();
		this.body.rotation = this.playerInfo.rotation;
		// Flips the sign of the x scale to match facing. Abs keeps its size.
		Fix facing = this.playerInfo.isFacingRight ? 1 : -1;
		base.transform.localScale = new Vector3(Mathf.Abs(base.transform.localScale.x) * (float)facing, base.transform.localScale.y, base.transform.localScale.z);
		this.player.InSparkShot = true;
		// The aim origin stays at the player until Fire moves it to the spawn point.
		this.player.CustomAimAbilityPosition = this.body.position;
		if (!this.playerInfo.isGrounded)
		{
			this.body.externalVelocity = this.playerInfo.externalVelocity;
			this.body.selfImposedVelocity = this.playerInfo.selfImposedVelocity;
		}
		this.animator.beginAnimThenDoAction(this.animData.GetAnimation("enter"), new Action(this.Fire), 1f);
		this.state = SparkShot.State.Enter;
		this.sparkBody = null;
		this.chargeTime = Fix.Zero;
		this.enterGrounded = this.playerInfo.isGrounded;
	}

	/// <summary>
	/// The spawn offset is scaled by the player's scale and rotated by the body rotation. For
	/// example, at rotation 0 and scale 2, an offset of (0,1) lands 2 units above the body.
	/// </summary>
	private void Fire()
	{
		Vec2 spawnPosition = this.body.position;
		spawnPosition += Vec2.ComplexMul(new Vec2(this.body.rotation), this.body.fixtrans.Scale * this.projectileOffset);
		this.sparkBody = FixTransform.InstantiateFixed<BoplBody>(this.SparkPrefab, spawnPosition, this.body.rotation);
		this.sparkBody.Scale = this.body.fixtrans.Scale;
		this.player.CustomAimAbilityPosition = spawnPosition;
		this.sparkBody.StartVelocity = this.projectileStartSpeed * this.body.up;
		this.animator.beginAnimThenDoAction(this.animData.GetAnimation("enterToIdle"), new Action(this.Idle), 1f);
		this.sparkBody.GetComponent<SpriteRenderer>().material = this.playerInfo.playerMaterial;
		this.sparkBody.GetComponent<Item>().OwnerId = this.playerInfo.playerId;
		this.missile = this.sparkBody.GetComponent<Missile>();
		AudioManager.Get().Play("transform1");
	}

	private void Idle()
	{
		this.animator.beginAnimation(this.animData.GetAnimation("idle"), 1f);
		this.state = SparkShot.State.Idle;
	}

	/// <summary>
	/// Does nothing while time is stopped, unless the player is protected from time stop. A release
	/// during Enter is ignored, so the projectile still fires, and one during Exit is ignored, so
	/// Finish is scheduled only once.
	/// </summary>
	private void OldUpdate()
	{
		if (GameTime.IsTimeStopped() && !this.player.isProtectedFromTimeStop)
		{
			return;
		}
		if (!this.player.AbilityButtonIsDown(this.playerInfo.AbilityButtonUsedIndex012) && this.state != SparkShot.State.Enter && this.state != SparkShot.State.Exit)
		{
			this.state = SparkShot.State.Exit;
			this.animator.beginAnimThenDoAction(this.animData.GetAnimation("idle"), new Action(this.Finish), 1f);
		}
	}

	public override void UpdateSim(Fix simDeltaTime)
	{
		this.chargeTime += GameTime.FixedDeltaTime(this.playerInfo.playerId, simDeltaTime);
		this.OldUpdate();
		// While airborne, landing ends the ability. While grounded, a missing or inactive ground
		// ends it.
		if (!this.physics.IsGrounded())
		{
			if (this.physics.VelocityBasedRaycasts(true, simDeltaTime))
			{
				AbilityExitInfo landInfo = default(AbilityExitInfo);
				this.body.rotation = Fix.Zero;
				landInfo.justlanded = true;
				landInfo.groundedSpeed = this.physics.groundedSpeed;
				landInfo.isGrounded = this.physics.IsGrounded();
				// These exits always report facing right.
				landInfo.isFacingRight = true;
				landInfo.position = this.body.position;
				landInfo.selfImposedVelocity = this.body.selfImposedVelocity;
				landInfo.externalVelocity = this.body.externalVelocity;
				landInfo.currentlyAttachedGround = this.physics.getAttachedGround();
				landInfo.lastSprite = this.spriteRen.sprite;
				landInfo.groundedLocalPosition = this.physics.LocalPlatformPos;
				landInfo.radius = this.physics.radius;
				this.player.InSparkShot = false;
				this.ability.ExitAbility(landInfo);
				return;
			}
		}
		else if (this.physics.getAttachedGround() == null || !this.physics.getAttachedGround().gameObject.activeSelf)
		{
			AbilityExitInfo fallInfo = default(AbilityExitInfo);
			this.body.rotation = Fix.Zero;
			fallInfo.isGrounded = false;
			fallInfo.isFacingRight = true;
			fallInfo.position = this.body.position;
			fallInfo.selfImposedVelocity = this.body.selfImposedVelocity;
			fallInfo.externalVelocity = this.body.externalVelocity;
			fallInfo.currentlyAttachedGround = null;
			fallInfo.lastSprite = this.spriteRen.sprite;
			fallInfo.radius = this.physics.radius;
			this.player.InSparkShot = false;
			this.ability.ExitAbility(fallInfo);
			return;
		}
		// Calls Move with zero input.
		this.physics.Move(Vec2.zero, simDeltaTime, true, false);
		// Steering runs only while the projectile exists, is initialized and the ability is not
		// exiting.
		if (this.sparkBody != null && !this.sparkBody.IsDestroyed && this.sparkBody.HasBeenInitialized && this.state != SparkShot.State.Exit)
		{
			this.player.CustomAimAbilityPosition = this.sparkBody.position;
			Vec2 aim = this.player.AimVector();
			Vec2 flightDirection = Vec2.NormalizedSafe(this.sparkBody.velocity);
			Tools.Angle2(flightDirection, aim);
			this.missile.Stabilize();
			Fix rotationStep;
			// The sign of the cross product picks the turn direction. For example,
			// SparkRotationSpeed 100 and a tick of 0.01 gives a turn angle of 1 per tick.
			if (Vec2.Cross(flightDirection, aim) > 0L)
			{
				rotationStep = GameTime.FixedDeltaTime(this.player.Id, simDeltaTime) * this.SparkRotationSpeed;
			}
			else
			{
				rotationStep = -GameTime.FixedDeltaTime(this.player.Id, simDeltaTime) * this.SparkRotationSpeed;
			}
			Vec2 newUp = Vec2.ComplexMul(this.sparkBody.up, new Vec2(rotationStep));
			// An aim inside the deadzone keeps the current heading and cancels the turn.
			if (Vec2.SqrMagnitude(aim) < Constants.DEADZONE * Constants.DEADZONE)
			{
				aim = this.sparkBody.up;
				newUp = this.sparkBody.up;
			}
			// An absolute dot product below 0.8 means the aim is more than about 37 degrees off
			// the heading. The cross sign chooses which way the steer animation flips.
			if (Fix.Abs(Vec2.Dot(aim, this.sparkBody.up)) < 0.8f)
			{
				bool flipped = Vec2.Cross(aim, this.sparkBody.up) < 0L;
				this.missile.SteerAnimation(flipped);
			}
			// When the aim is close to the body's up or down axis, a left or right pose returns to
			// idle.
			if (Fix.Abs(Vec2.Dot(aim, this.body.up)) > 0.8f)
			{
				Debug.DrawRay(this.body.position, this.body.up, Color.red);
				if (this.state == SparkShot.State.Left)
				{
					this.animator.beginAnimThenDoAction(this.animData.GetAnimation("leftToIdle"), delegate()
					{
						this.animator.beginAnimation(this.animData.GetAnimation("idle"), 1f);
						this.state = SparkShot.State.Idle;
					}, 1f);
					this.state = SparkShot.State.InTransition;
				}
				else if (this.state == SparkShot.State.Right)
				{
					this.animator.beginAnimThenDoAction(this.animData.GetAnimation("rightToIdle"), delegate()
					{
						this.animator.beginAnimation(this.animData.GetAnimation("idle"), 1f);
						this.state = SparkShot.State.Idle;
					}, 1f);
					this.state = SparkShot.State.InTransition;
				}
			}
			else if (Vec2.Dot(aim, this.body.right) * Mathf.Sign(base.transform.localScale.x) > 0L)
			{
				Debug.DrawRay(this.body.position, this.body.right, Color.red);
				if (this.state == SparkShot.State.Idle)
				{
					this.animator.beginAnimThenDoAction(this.animData.GetAnimation("idleToRight"), delegate()
					{
						this.animator.beginAnimation(this.animData.GetAnimation("right"), 1f);
						this.state = SparkShot.State.Right;
					}, 1f);
					this.state = SparkShot.State.InTransition;
				}
				else if (this.state == SparkShot.State.Left)
				{
					this.animator.beginAnimThenDoAction(this.animData.GetAnimation("leftToIdle"), delegate()
					{
						this.animator.beginAnimation(this.animData.GetAnimation("idle"), 1f);
						this.state = SparkShot.State.Idle;
					}, 1f);
					this.state = SparkShot.State.InTransition;
				}
			}
			else
			{
				Debug.DrawRay(this.body.position, -this.sparkBody.transform.right, Color.red);
				if (this.state == SparkShot.State.Idle)
				{
					this.animator.beginAnimThenDoAction(this.animData.GetAnimation("idleToLeft"), delegate()
					{
						this.animator.beginAnimation(this.animData.GetAnimation("left"), 1f);
						this.state = SparkShot.State.Left;
					}, 1f);
					this.state = SparkShot.State.InTransition;
				}
				else if (this.state == SparkShot.State.Right)
				{
					this.animator.beginAnimThenDoAction(this.animData.GetAnimation("rightToIdle"), delegate()
					{
						this.animator.beginAnimation(this.animData.GetAnimation("idle"), 1f);
						this.state = SparkShot.State.Idle;
					}, 1f);
					this.state = SparkShot.State.InTransition;
				}
			}
			// Only the direction changes; the projectile's speed is kept.
			this.sparkBody.velocity = newUp * Vec2.Magnitude(this.sparkBody.velocity);
			this.sparkBody.up = newUp;
		}
	}

	/// <summary>
	/// Callback of the release animation. ExitAbility fills in the empty info.
	/// </summary>
	private void Finish()
	{
		AbilityExitInfo newinfo = default(AbilityExitInfo);
		this.player.InSparkShot = false;
		this.ExitAbility(newinfo);
	}

	/// <summary>
	/// Overwrites every listed field of the incoming info with the current body and physics state
	/// before handing it on.
	/// </summary>
	public void ExitAbility(AbilityExitInfo info)
	{
		info.selfImposedVelocity = this.body.selfImposedVelocity;
		info.externalVelocity = this.body.externalVelocity;
		info.isFacingRight = (base.transform.localScale.x >= 0f);
		info.position = this.body.position;
		info.groundedSpeed = this.physics.groundedSpeed;
		info.isGrounded = this.physics.IsGrounded();
		info.currentlyAttachedGround = this.physics.getAttachedGround();
		info.lastSprite = this.spriteRen.sprite;
		info.groundedLocalPosition = this.physics.LocalPlatformPos;
		info.radius = this.physics.radius;
		this.player.InSparkShot = false;
		this.ability.ExitAbility(info);
	}

	public override void Init()
	{
	}

	[SerializeField]
	private AnimationData animData;

	public Fix ProjectileScaling = Fix.One;

	public Fix AuraMinAlpha = 0.1f;

	public Fix AuraMaxAlpha = 0.8f;

	/// <summary>
	/// Angle per unit of time by which the projectile turns toward the aim.
	/// </summary>
	public Fix SparkRotationSpeed = 100L;

	[SerializeField]
	private BoplBody SparkPrefab;

	[SerializeField]
	private Explosion ExplosionPrefab;

	[SerializeField]
	private Vec2 projectileOffset;

	private BoplBody sparkBody;

	private Missile missile;

	private PlayerInfo playerInfo;

	private Player player;

	private SpriteAnimator animator;

	private SpriteRenderer spriteRen;

	private PlayerBody body;

	private Ability ability;

	private PlayerPhysics physics;

	private DPhysicsBox hurtbox;

	private SpriteRenderer prefabSpriteRen;

	private SparkShot.State state;

	public Fix projectileStartSpeed = 15L;

	private Fix chargeTime;

	private bool enterGrounded;

	public Fix ChannelCamShake;
}
