/*
 * Runs a player's drill form. The player steers toward the aim direction, digs through layers in
 * `drillables` while underground, and falls under gravity in the air. `OnEnterAbility` sets up the
 * body from the player info and plays the "enter" animation, whose callback `startDrill` turns
 * drilling and hitboxes on. `UpdateSim` then runs each fixed-point tick: it collides a scaled,
 * rotated box, switches between underground and airborne motion, and tints trails and particles by
 * the platform hit. Releasing the ability button above ground ends the form, and `exitAbility`
 * returns position and velocities through `ExitAbility` to the shared `Ability`. `Update` only
 * moves particles and drives trail visibility and sound loops.
 */
using System;
using System.Collections.Generic;
using BoplFixedMath;
using Steamworks;
using TMPro;
using UnityEngine;

public class Drill : MonoUpdatable, IAbilityComponent
{
	/// <summary>
	/// Registers with `Updater` so `UpdateSim` gets called, and caches sibling components. It also
	/// spawns a burrow particle system with no parent. The prefab must have a child and a
	/// grandchild particle system, because `GetChild(0)` is read twice.
	/// </summary>
	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		this.spriteRen = base.GetComponent<SpriteRenderer>();
		this.body = base.GetComponent<PlayerBody>();
		this.ability = base.GetComponent<Ability>();
		this.animator = base.GetComponent<SpriteAnimator>();
		this.hurtbox = base.GetComponent<DPhysicsBox>();
		this.hitboxCombo = base.GetComponent<HitboxCombo>();
		this.burrowParticle = UnityEngine.Object.Instantiate<ParticleSystem>(this.particleSystemPrefab, this.particleSystemPrefab.transform.position, Quaternion.identity);
		this.burrowParticle_child = this.burrowParticle.transform.GetChild(0).GetComponent<ParticleSystem>();
		this.burrowParticle_childchild = this.burrowParticle_child.transform.GetChild(0).GetComponent<ParticleSystem>();
	}

	/// <summary>
	/// Turns hitboxes off, stops burrowing particles and copies the body's current velocities into
	/// the exit info. The caller has already filled in `position`.
	/// </summary>
	public void ExitAbility(AbilityExitInfo info)
	{
		this.hitboxCombo.SetActiveHitboxes(false);
		if (this.burrowParticle != null)
		{
			this.burrowParticle.Stop();
		}
		info.selfImposedVelocity = this.body.selfImposedVelocity;
		info.externalVelocity = this.body.externalVelocity;
		// Facing comes from the sign of the horizontal velocity, and a velocity of exactly zero
		// counts as facing right.
		info.isFacingRight = Vec2.Dot(this.body.Velocity, Vec2.right) >= BoplFixedMath.Fix.Zero;
		this.ability.ExitAbility(info);
	}

	public override void Init()
	{
	}

	private void Update()
	{
		if (this.burrowParticle != null)
		{
			// The prefab's own position serves as a local offset, rotated by this transform and
			// scaled by the player. For example, offset (0,1) at scale 2 with no rotation puts the
			// particles 2 units above the player.
			this.burrowParticle.transform.position = base.transform.position + base.transform.rotation * this.particleSystemPrefab.transform.position * (float)this.player.Scale;
			this.burrowParticle.transform.rotation = base.transform.rotation;
		}
		this.slimeTrail_dark.enabled = this.isUnderground;
		this.slimeTrail_medium.enabled = this.isUnderground;
		this.slimeTrail_light.enabled = this.isUnderground;
		// Sound loops run only while time flows for this player. The underground loop takes
		// priority through the early return.
		if (!GameTime.IsTimeStopped() || this.player.isProtectedFromTimeStop)
		{
			if (this.isUnderground)
			{
				AudioManager.Get().PlayOrContinueLoop("drill_underground_loop", false);
				return;
			}
			if (this.isDrilling)
			{
				AudioManager.Get().PlayOrContinueLoop("drill_loop", false);
			}
		}
	}

	/// <summary>
	/// Resets per-entry state. `isDrilling` stays false until the "enter" animation finishes and
	/// calls `startDrill`.
	/// </summary>
	public void OnEnterAbility()
	{
		this.playerInfo = this.ability.GetPlayerInfo();
		this.player = PlayerHandler.Get().GetPlayer(this.playerInfo.playerId);
		this.spriteRen.material = this.playerInfo.playerMaterial;
		this.body.rotation = this.playerInfo.rotation;
		AudioManager.Get().Play("drill_start", false);
		this.animator.beginAnimThenDoAction(this.animData.GetAnimation("enter"), new Action(this.startDrill));
		this.isDrilling = false;
		this.timePassed = Fix.Zero;
		this.isUnderground = false;
		this.body.externalVelocity = this.playerInfo.externalVelocity;
		this.body.selfImposedVelocity = this.playerInfo.selfImposedVelocity;
		// Shifts the start position by `onEnterOffset`, scaled and rotated into the frame of the
		// incoming up vector. `exitAbility(true)` subtracts the same shift.
		this.body.position = this.playerInfo.position + Vec2.ComplexMul(this.onEnterOffset * this.player.Scale, Vec2.MulByNegI(this.playerInfo.upVector));
		// Position was set directly, so the hurtbox and transform are synced now rather than on
		// the next tick.
		this.hurtbox.UpdatePhysicsPositions();
		base.transform.position = (Vector3)this.body.position;
		// Hitboxes are spawned once per player id and kept off until `startDrill`.
		this.hitboxCombo.SpawnHitboxesIfNotYetSpawned(this.playerInfo.playerId);
		this.hitboxCombo.SetActiveHitboxes(false);
		this.hitboxCombo.UpdateHitBoxPositionsAndScale();
		this.hitboxCombo.SyncPhysicsPosition();
	}

	private void OnDrawGizmos()
	{
		float playerScale = (this.player == null) ? 1f : ((float)this.player.Scale);
		// `drillHitbox` holds half extents, so it is doubled to draw the full box.
		Gizmos.DrawWireCube(base.transform.position + (Vector3)this.drillOffset, (Vector3)this.drillHitbox * 2f * playerScale);
		if (this.isUnderground)
		{
			Vec2 externalVelocity = this.body.externalVelocity;
			Debug.DrawLine(base.transform.position, base.transform.position + (Vector3)externalVelocity, Color.magenta);
		}
	}

	private void startDrill()
	{
		this.animator.beginAnim(this.animData.GetAnimation("loop"), null);
		this.isDrilling = true;
		this.hitboxCombo.SetActiveHitboxes(true);
	}

	/// <summary>
	/// Scale changes are relative, so they compound. A multiplier of 1.5 followed by 2 leaves the
	/// particles at 3 times their original size.
	/// </summary>
	public void OnScaleChanged(Fix scaleMultiplier)
	{
		if (this.burrowParticle != null)
		{
			this.burrowParticle.transform.localScale *= (float)scaleMultiplier;
			this.burrowParticle_child.transform.localScale *= (float)scaleMultiplier;
			this.burrowParticle_childchild.transform.localScale *= (float)scaleMultiplier;
		}
	}

	/// <summary>
	/// Spawns a three-level dust cloud scaled by the player and colors it from the current
	/// platform. The loop body never runs on an empty color list, so the prefab colors stay in that
	/// case.
	/// </summary>
	private void spawnDustCloud(Vector3 pos, Vector3 normal)
	{
		ParticleSystem particleSystem = UnityEngine.Object.Instantiate<ParticleSystem>(this.dustCloudParticlePrefab, base.transform.position, base.transform.rotation);
		particleSystem.transform.position = pos;
		particleSystem.transform.up = normal;
		particleSystem.transform.localScale = particleSystem.transform.localScale * (float)this.player.Scale;
		particleSystem.transform.GetChild(0).localScale = particleSystem.transform.GetChild(0).localScale * (float)this.player.Scale;
		particleSystem.transform.GetChild(0).GetChild(0).localScale = particleSystem.transform.GetChild(0).GetChild(0).localScale * (float)this.player.Scale;
		for (int i = 0; i < this.platformDependentColors.Count; i++)
		{
			// A live slime platform lends its sprite color, with the child particles darkened 40%
			// toward black.
			if (this.currentPlatformType == PlatformType.slime && this.currentPlatform != null && !this.currentPlatform.IsDestroyed)
			{
				Color color = this.currentPlatform.GetSpriteRenderer().color;
				ParticleSystem.MainModule rootMain = particleSystem.main;
				rootMain.startColor = color;
				ParticleSystem childParticles = particleSystem.transform.GetChild(0).GetComponent<ParticleSystem>();
				ParticleSystem.MainModule childMain = childParticles.main;
				childMain.startColor = Color.Lerp(color, Color.black, 0.4f);
				ParticleSystem.MainModule grandchildMain = childParticles.transform.GetChild(0).GetComponent<ParticleSystem>().main;
				grandchildMain.startColor = color;
				return;
			}
			if (this.platformDependentColors[i].type == this.currentPlatformType)
			{
				ParticleSystem.MainModule rootMain = particleSystem.main;
				rootMain.startColor = this.platformDependentColors[i].light;
				ParticleSystem childParticles = particleSystem.transform.GetChild(0).GetComponent<ParticleSystem>();
				ParticleSystem.MainModule childMain = childParticles.main;
				childMain.startColor = this.platformDependentColors[i].dark;
				ParticleSystem.MainModule grandchildMain = childParticles.transform.GetChild(0).GetComponent<ParticleSystem>().main;
				grandchildMain.startColor = this.platformDependentColors[i].light;
				return;
			}
		}
	}

	/// <summary>
	/// Resumes burrow particles when the object is re-enabled mid-burrow.
	/// </summary>
	private void OnEnable()
	{
		if (this.isUnderground && this.isDrilling && this.burrowParticle != null)
		{
			this.burrowParticle.gameObject.SetActive(true);
			this.burrowParticle.Play();
		}
	}

	/// <summary>
	/// The burrow system is not a child, so it would outlive this object. Setting the `Destroy`
	/// stop action and then stopping makes it remove itself once its remaining particles die out.
	/// </summary>
	private void OnDestroy()
	{
		if (this.burrowParticle != null)
		{
			ParticleSystem.MainModule main = this.burrowParticle.main;
			main.stopAction = ParticleSystemStopAction.Destroy;
			this.burrowParticle.Play();
			this.burrowParticle.Stop();
		}
	}

	/// <summary>
	/// `Play` then `Stop` halts emission and leaves live particles to fade.
	/// </summary>
	private void OnDisable()
	{
		if (this.burrowParticle != null)
		{
			this.burrowParticle.Play();
			this.burrowParticle.Stop();
		}
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
		// The delta can be rescaled per player. When it comes back zero, only hitbox placement is
		// refreshed and all other state is frozen.
		SimDeltaTime = GameTime.FixedDeltaTime(this.ability.GetPlayerId(), SimDeltaTime);
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		// Restores hitboxes if they were turned off while drilling is still active.
		if (!this.hitboxCombo.AreHitboxesActive() && this.isDrilling)
		{
			this.hitboxCombo.SetActiveHitboxes(true);
		}
		if (SimDeltaTime == Fix.Zero)
		{
			this.hitboxCombo.UpdateHitBoxPositionsAndScale();
			return;
		}
		this.timePassed += SimDeltaTime;
		if (this.timePassed > AchievementHandler.timeInDrillBeforeAcheivementIsAwarded && this.player.IsLocalPlayer)
		{
			AchievementHandler.TryAwardAchievement(AchievementHandler.AchievementEnum.StayInDrillFormFor10Seconds);
		}
		// Box center is offset along the body's rotation, and the extents scale with the player.
		// For example, `drillHitbox` (0.5,1) at scale 2 gives half extents 1 and 2 and
		// `inverseExtents` (1, 0.5).
		Box box = default(Box);
		box.center = this.body.position + Vec2.ComplexMul(this.drillOffset * this.player.Scale, this.body.right);
		box.right = this.body.right * this.drillHitbox.x * this.player.Scale;
		box.up = this.body.up * this.drillHitbox.y * this.player.Scale;
		box.inverseExtents = new Vec2(Fix.One / (this.drillHitbox.x * this.player.Scale), Fix.One / (this.drillHitbox.y * this.player.Scale));
		box.layer = LayerMask.NameToLayer("Player");
		int hitCount = 0;
		this.stuckInGround = false;
		if (this.isDrilling)
		{
			hitCount = DetPhysics.Get().CollideBox(box, ref Drill.collisionBuffer, this.drillables);
		}
		else
		{
			hitCount = DetPhysics.Get().CollideBox(box, ref Drill.collisionBuffer, this.drillables);
			if (hitCount > 0)
			{
				this.stuckInGround = true;
			}
		}
		if (hitCount > 0)
		{
			// Only buffer slot 0 is read. A hit without a `StickyRoundedRectangle` leaves the
			// previous platform in place.
			StickyRoundedRectangle hitPlatform = Drill.collisionBuffer[0].fixTrans?.GetComponent<StickyRoundedRectangle>();
			if (hitPlatform != null)
			{
				this.currentPlatform = hitPlatform;
				this.currentPlatformType = hitPlatform.platformType;
			}
		}
		this.player.CustomAimAbilityPosition = this.body.position;
		Vec2 aimDirection = this.player.AimVector();
		if (aimDirection != Vec2.zero)
		{
			// Underground, the turn rate is scaled by a curve of the current self speed; in the
			// air the full rate applies.
			Fix turnRateFactor = this.SpeedToRotationSpeed01.Evaluate(Vec2.Magnitude(this.body.selfImposedVelocity));
			Fix maxRadiansDelta = (!this.isUnderground) ? (this.rotationSpeedAir * SimDeltaTime) : (this.rotationSpeedAir * turnRateFactor * SimDeltaTime);
			// The drill tip is `-body.up`, turned toward the aim by at most `maxRadiansDelta`
			// radians per tick.
			Vec2 tipDirection = Vec2.ApproachNormalizedVector(-this.body.up, aimDirection, maxRadiansDelta);
			this.body.up = -tipDirection;
		}
		if (this.stuckInGround)
		{
			this.body.selfImposedVelocity = Vec2.zero;
		}
		bool leftGroundThisTick = false;
		// This branch entered means underground this tick. The block inside runs only on the tick
		// the drill enters the ground.
		if (hitCount > 0 && !this.stuckInGround)
		{
			bool wasUnderground = this.isUnderground;
			this.isUnderground = true;
			if (!wasUnderground && this.isUnderground)
			{
				if (Drill.collisionBuffer[0].fixTrans != null)
				{
					StickyRoundedRectangle stickyRoundedRectangle = this.currentPlatform;
					// Entry is refused when the surface normal and the body's up vector have a
					// non-positive dot product. The ability then ends at the current position
					// without the enter offset.
					if (stickyRoundedRectangle != null && Vec2.Dot(stickyRoundedRectangle.currentNormal(this.body), this.body.up) <= Fix.Zero)
					{
						this.exitAbility(false);
						return;
					}
				}
				if (this.burrowParticle != null)
				{
					this.burrowParticle.Play();
				}
				// Compares squared speeds to avoid a square root. With `minUndergroundSpeed` 5 and
				// a speed of 3, the speed is raised to 5 in the same direction.
				if (Vec2.SqrMagnitude(this.body.selfImposedVelocity) < this.minUndergroundSpeed * this.minUndergroundSpeed)
				{
					this.body.selfImposedVelocity = Vec2.NormalizedSafe(this.body.selfImposedVelocity) * this.minUndergroundSpeed;
				}
				// The entry multiplier applies once. External velocity is cleared so only
				// self-propulsion moves the drill underground.
				this.body.selfImposedVelocity *= this.EnterGroundSpeedMultiplier;
				this.body.externalVelocity = Vec2.zero;
				// The threshold is compared against squared speed, so a value of 25 means a speed
				// above 5. The same holds for `minSpeedBeforeDustCloud`.
				if (Vec2.SqrMagnitude(this.body.selfImposedVelocity) > this.minSpeedBeforeDustCloudOnEntry)
				{
					Vector3 normal = -base.transform.up;
					Vector3 pos = base.transform.position - base.transform.up * (this.dustCloudParticlePrefab.transform.position.y + this.particleOffsetOnEntry);
					this.spawnDustCloud(pos, normal);
					AudioManager.Get().Play("drill_underground_enter", false);
					AudioManager.Get().Play("debris", false);
				}
			}
			this.timeUnderground += SimDeltaTime;
		}
		else
		{
			if (this.isUnderground)
			{
				// Applies the exit multiplier once, on the tick the drill leaves the ground.
				// `leftGroundThisTick` lets a button already released end the ability at once.
				this.body.selfImposedVelocity *= this.leaveGroundSpeedMultiplier;
				if (Vec2.SqrMagnitude(this.body.selfImposedVelocity) > this.minSpeedBeforeDustCloud)
				{
					Vector3 exitNormal = base.transform.up;
					Vector3 exitPos = base.transform.position + base.transform.up * (this.dustCloudParticlePrefab.transform.position.y * (float)this.player.Scale);
					this.spawnDustCloud(exitPos, exitNormal);
					AudioManager.Get().Play("drill_underground_exit", false);
					AudioManager.Get().Play("debris", false);
				}
				leftGroundThisTick = true;
			}
			if (this.burrowParticle != null)
			{
				this.burrowParticle.Stop();
			}
			this.isUnderground = false;
		}
		if (this.isUnderground)
		{
			// Underground, velocity keeps its magnitude but is forced along the tip, then thrust
			// is added. For example, speed 4 with `drillstr` 10 and a delta of 0.1 becomes 5.
			this.body.selfImposedVelocity = -this.body.up * Vec2.Magnitude(this.body.selfImposedVelocity);
			this.body.selfImposedVelocity += -this.body.up * this.drillstr * SimDeltaTime;
		}
		else if (this.body.ropeBody == null || !this.body.ropeBody.enabled)
		{
			// Air gravity is skipped while an enabled rope body exists. `strongGravity` applies
			// only during the first `keepStrongGravitySeconds` while vertical velocity is below
			// `maxEarlyFallSpeed`; otherwise `gravityStr` applies.
			if (this.timePassed < this.keepStrongGravitySeconds && this.body.selfImposedVelocity.y < this.maxEarlyFallSpeed)
			{
				this.body.selfImposedVelocity += Vec2.down * this.strongGravity * SimDeltaTime;
			}
			else
			{
				this.body.selfImposedVelocity += Vec2.down * this.gravityStr * SimDeltaTime;
			}
		}
		if (hitCount > 0 && this.currentPlatform != null)
		{
			StickyRoundedRectangle platform = this.currentPlatform;
			// Carries the drill along with a moving platform by adding the platform's velocity at
			// the body position.
			this.body.position += platform.VelocityAtPos(this.body.position) * SimDeltaTime;
			if (this.burrowParticle != null)
			{
				int i = 0;
				// The first matching color entry tints the trails and burrow particles, and the
				// grandchild keeps its own alpha. If a non-matching entry is reached on a slime
				// platform, the slime branch derives the shades from the sprite color: medium is
				// 40% and dark 80% toward black.
				while (i < this.platformDependentColors.Count)
				{
					if (platform.platformType == this.platformDependentColors[i].type)
					{
						this.slimeTrail_dark.color = this.platformDependentColors[i].dark;
						this.slimeTrail_medium.color = this.platformDependentColors[i].medium;
						this.slimeTrail_light.color = this.platformDependentColors[i].light;
						ParticleSystem.MainModule burrowMain = this.burrowParticle.main;
						burrowMain.startColor = this.platformDependentColors[i].light;
						ParticleSystem.MainModule childMain = this.burrowParticle_child.main;
						childMain.startColor = this.platformDependentColors[i].light;
						ParticleSystem.MainModule childchildMain = this.burrowParticle_childchild.main;
						Color light = this.platformDependentColors[i].light;
						light.a = childchildMain.startColor.color.a;
						childchildMain.startColor = light;
						break;
					}
					if (platform.platformType == PlatformType.slime)
					{
						this.slimeTrail_light.color = platform.GetSpriteRenderer().color;
						this.slimeTrail_medium.color = Color.Lerp(this.slimeTrail_light.color, Color.black, 0.4f);
						this.slimeTrail_dark.color = Color.Lerp(this.slimeTrail_light.color, Color.black, 0.8f);
						ParticleSystem.MainModule burrowMain = this.burrowParticle.main;
						burrowMain.startColor = this.slimeTrail_light.color;
						ParticleSystem.MainModule childMain = this.burrowParticle_child.main;
						childMain.startColor = this.slimeTrail_light.color;
						ParticleSystem.MainModule childchildMain = this.burrowParticle_childchild.main;
						Color color = this.slimeTrail_medium.color;
						color.a = childchildMain.startColor.color.a;
						childchildMain.startColor = color;
						break;
					}
					else
					{
						i++;
					}
				}
			}
		}
		// Burrowing detaches any rope from the top attachment point.
		if (this.body.ropeBody != null && this.body.ropeBody.enabled && this.isUnderground)
		{
			this.body.AttachRope(null, this.body.topAttachment);
		}
		// Release counts only above ground. Clearing `isDrilling` stops this branch from firing
		// again while the exit animation plays.
		if (!this.player.AbilityButtonIsDown(this.playerInfo.AbilityButtonUsedIndex012) && !this.isUnderground && this.isDrilling)
		{
			if (leftGroundThisTick)
			{
				this.exitAbility(false);
				return;
			}
			this.isDrilling = false;
			AudioManager.Get().Play("drill_end", false);
			this.animator.beginAnimThenDoAction(this.animData.GetAnimation("exit"), delegate()
			{
				this.exitAbility(true);
			});
		}
		this.hitboxCombo.UpdateHitBoxPositionsAndScale();
	}

	/// <summary>
	/// Builds the exit info from the body position. With `useOffset` true, the shift applied on
	/// entry is undone, rotated by the current up vector.
	/// </summary>
	private void exitAbility(bool useOffset)
	{
		AbilityExitInfo info = default(AbilityExitInfo);
		info.position = this.body.position;
		if (useOffset)
		{
			info.position -= Vec2.ComplexMul(this.onEnterOffset * this.player.Scale, Vec2.MulByNegI(this.body.up));
		}
		this.ExitAbility(info);
	}

	/// <summary>
	/// Used both as the spawn source and, through its transform position, as the follow offset in
	/// `Update`.
	/// </summary>
	public ParticleSystem particleSystemPrefab;

	/// <summary>
	/// Per-platform shades for dust clouds, trails and burrow particles. The first entry with a
	/// matching type wins.
	/// </summary>
	public List<Drill.PlatformColors> platformDependentColors;

	[SerializeField]
	private SpriteRenderer slimeTrail_dark;

	[SerializeField]
	private SpriteRenderer slimeTrail_medium;

	[SerializeField]
	private SpriteRenderer slimeTrail_light;

	private ParticleSystem burrowParticle;

	private ParticleSystem burrowParticle_child;

	private ParticleSystem burrowParticle_childchild;

	private PlayerInfo playerInfo;

	private Player player;

	private SpriteRenderer spriteRen;

	private PlayerBody body;

	private Ability ability;

	private SpriteAnimator animator;

	private DPhysicsBox hurtbox;

	private HitboxCombo hitboxCombo;

	public ParticleSystem dustCloudParticlePrefab;

	public AnimationData animData;

	public Vec2 drillOffset;

	public Vec2 drillHitbox;

	private bool isDrilling;

	/// <summary>
	/// Layers the drill box collides with when testing for ground.
	/// </summary>
	public LayerMask drillables;

	private bool isUnderground;

	private bool stuckInGround;

	private Fix timeUnderground;

	public Fix gravityStr;

	public Fix drillstr;

	public Fix rotationSpeed;

	public Fix rotationSpeedAir;

	/// <summary>
	/// Maps self-imposed speed to the underground turn-rate factor.
	/// </summary>
	public AnimationCurveFixed SpeedToRotationSpeed01;

	public Fix minSpeedBeforeDustCloud;

	public Fix minSpeedBeforeDustCloudOnEntry;

	/// <summary>
	/// Extra distance added to the prefab's y offset when placing the entry dust cloud.
	/// </summary>
	public float particleOffsetOnEntry;

	public Vec2 onEnterOffset;

	public Fix minUndergroundSpeed;

	private PlatformType currentPlatformType;

	private StickyRoundedRectangle currentPlatform;

	private Fix timePassed;

	public Fix keepStrongGravitySeconds;

	public Fix strongGravity;

	public Fix maxEarlyFallSpeed;

	/// <summary>
	/// A default of `Fix.One` leaves speed unchanged on leaving the ground.
	/// </summary>
	public Fix leaveGroundSpeedMultiplier = Fix.One;

	/// <summary>
	/// A default of `Fix.One` leaves speed unchanged on entering the ground.
	/// </summary>
	public Fix EnterGroundSpeedMultiplier = Fix.One;

	/// <summary>
	/// Single-slot buffer shared by every instance. `CollideBox` fills it and returns a hit count,
	/// and only slot 0 is ever inspected.
	/// </summary>
	private static PhysicsParent[] collisionBuffer = new PhysicsParent[1];

	/// <summary>
	/// Serializable so the color list can be edited per platform type.
	/// </summary>
	[Serializable]
	public struct PlatformColors
	{
		public PlatformType type;

		public Color dark;

		public Color medium;

		public Color light;
	}
}
