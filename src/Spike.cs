/*
 * A player ability that raises a spike out of the platform under the player. OnEnterAbility syncs
 * physics, faces the sprite and plays a cast animation whose end calls CastSpike. CastSpike
 * raycasts from the player against the attached platform along the inverse surface normal. It
 * spawns the spike at the hit point as a child of the platform, plays dust and camera shake,
 * pushes the platform along the normal, and exits after the recover animation. With no live
 * ground, or when the ray misses, it exits at once.
 */
using System;
using BoplFixedMath;
using UnityEngine;

public class Spike : MonoUpdatable, IAbilityComponent
{
	public void OnScaleChanged(Fix scaleMultiplier)
	{
	}

	public override void Init()
	{
	}

	/// <summary>
	/// The two particle systems are created once and reused on each cast. The camera is found by
	/// tag, so an object tagged ShakableCamera must exist.
	/// </summary>
	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		this.animator = base.GetComponent<SpriteAnimator>();
		this.spriteRen = base.GetComponent<SpriteRenderer>();
		this.body = base.GetComponent<PlayerBody>();
		this.hitBox = base.GetComponent<DPhysicsBox>();
		this.ability = base.GetComponent<Ability>();
		this.playerPhysics = base.GetComponent<PlayerPhysics>();
		this.dustParticle = UnityEngine.Object.Instantiate<GameObject>(this.dustParticlePrefab, base.transform.position, Quaternion.identity).GetComponentInChildren<ParticleSystem>();
		this.dustParticleFar = UnityEngine.Object.Instantiate<GameObject>(this.dustParticle2Prefab, base.transform.position, Quaternion.identity).GetComponentInChildren<ParticleSystem>();
		this.shakeCam = GameObject.FindGameObjectWithTag("ShakableCamera").GetComponent<ShakableCamera>();
	}

	public void OnEnterAbility()
	{
		this.spriteRen.enabled = true;
		this.playerInfo = this.ability.GetPlayerInfo();
		this.spriteRen.material = this.playerInfo.playerMaterial;
		this.body.rotation = this.playerInfo.rotation;
		this.animator.beginAnimThenDoAction(this.animData.GetAnimation("cast"), new Action(this.CastSpike), 1f);
		this.playerPhysics.SyncPhysicsTo(this.playerInfo);
		this.hitBox.UpdatePhysicsPositions();
		this.body.position = this.playerInfo.position;
		float facing = this.playerInfo.isFacingRight ? 1f : -1f;
		// Sets the x scale to exactly 1 or -1 from facing.
		base.transform.localScale = new Vector3(facing, base.transform.localScale.y, base.transform.localScale.z);
	}

	private void CastSpike()
	{
		StickyRoundedRectangle attachedGround = this.playerPhysics.getAttachedGround();
		// The ground must exist, not be destroyed and be active in the hierarchy. Otherwise the
		// ability ends without a spike.
		if (attachedGround == null || attachedGround.IsDestroyed || !attachedGround.ThisGameObject().activeInHierarchy)
		{
			this.ExitAbility();
			return;
		}
		this.groundRect = attachedGround.GetComponent<DPhysicsRoundedRect>();
		// Keeps at most one spike per component: the previous spike is destroyed before a new one
		// is made.
		if (this.currentSpike != null)
		{
			Updater.DestroyFix(this.currentSpike.gameObject);
		}
		Vec2 normal = attachedGround.currentNormal(this.body.position);
		Fix hmin = Fix.Zero;
		Fix hitDistance = Fix.Zero;
		if (!Raycast.RayCastRoundedRect(this.body.position, -normal, this.groundRect.GetRoundedRect(), out hmin, out hitDistance))
		{
			print("Spike raycast inexplicibly missed");
			this.ExitAbility();
			return;
		}
		// The spike sits at the hit point. For example, a body at (3,2) with normal (0,1) and
		// hitDistance 0.5 gives (3,1.5).
		Vec2 spikePosition = this.body.position - normal * hitDistance;
		AudioManager.Get().Play("spikeRock");
		this.dustParticle.transform.parent.position = base.transform.position;
		this.dustParticle.transform.parent.up = base.transform.up;
		this.dustParticle.Play();
		this.dustParticleFar.transform.parent.position = spikePosition;
		this.dustParticleFar.transform.parent.up = base.transform.up;
		this.dustParticleFar.Play();
		this.shakeCam.AddTrauma(this.trauma);
		Vec2 position = spikePosition;
		this.currentSpike = FixTransform.InstantiateFixed<SpikeAttack>(this.spikePrefab, position);
		this.currentSpike.GetComponent<Explosion>().PlayerOwnerId = this.playerInfo.playerId;
		FixTransform spikeFixTrans = this.currentSpike.GetComponent<FixTransform>();
		spikeFixTrans.up = normal;
		spikeFixTrans.transform.SetParent(this.groundRect.transform);
		// Uses the inverse of the platform's x scale on both axes.
		this.currentSpike.transform.localScale = new Vector3(1f / attachedGround.transform.localScale.x, 1f / attachedGround.transform.localScale.x, 1f);
		this.currentSpike.Initialize(spikePosition, this.surfaceOffset, attachedGround, this.hitBox.Scale, true, false);
		// Pushes the platform along the surface normal, scaled by castForce, at the player's
		// position.
		attachedGround.GetGroundBody().AddForceAtPosition(normal * this.castForce, this.body.position, ForceMode2D.Force);
		this.animator.beginAnimThenDoAction(this.animData.GetAnimation("recover"), delegate()
		{
			this.ExitAbility();
		}, 1f);
	}

	/// <summary>
	/// Position, velocities, sprite and radius are always set. The ground and local platform
	/// position are added only when the player is grounded.
	/// </summary>
	public void ExitAbility(AbilityExitInfo exitInfo)
	{
		this.body.rotation = Fix.Zero;
		exitInfo.groundedSpeed = Vec2.Magnitude(this.body.selfImposedVelocity);
		exitInfo.isGrounded = this.playerPhysics.IsGrounded();
		exitInfo.isFacingRight = this.playerInfo.isFacingRight;
		exitInfo.radius = this.playerPhysics.radius;
		if (this.playerPhysics.IsGrounded())
		{
			this.playerPhysics.getAttachedGround().currentNormal(this.body.position);
			exitInfo.position = this.body.position;
			exitInfo.currentlyAttachedGround = this.playerPhysics.getAttachedGround();
			exitInfo.groundedLocalPosition = this.playerPhysics.LocalPlatformPos;
		}
		else
		{
			exitInfo.position = this.body.position;
		}
		exitInfo.selfImposedVelocity = this.body.selfImposedVelocity;
		exitInfo.externalVelocity = this.body.externalVelocity;
		exitInfo.lastSprite = this.spriteRen.sprite;
		this.ability.ExitAbility(exitInfo);
	}

	/// <summary>
	/// Starts from an empty info and lets the overload fill it in.
	/// </summary>
	private void ExitAbility()
	{
		AbilityExitInfo exitInfo = default(AbilityExitInfo);
		this.ExitAbility(exitInfo);
	}

	/// <summary>
	/// Calls Move with zero input only while the player is grounded.
	/// </summary>
	public override void UpdateSim(Fix simDeltaTime)
	{
		if (this.playerPhysics.IsGrounded())
		{
			this.playerPhysics.Move(Vec2.zero, simDeltaTime, true, false);
		}
	}

	[SerializeField]
	private Fix surfaceOffset = 0.5f;

	[SerializeField]
	private float trauma = 0.3f;

	[SerializeField]
	private Fix castForce = 10L;

	private SpriteAnimator animator;

	private SpriteRenderer spriteRen;

	private PlayerBody body;

	private DPhysicsBox hitBox;

	private Ability ability;

	private PlayerPhysics playerPhysics;

	private PlayerInfo playerInfo;

	private SpikeAttack currentSpike;

	private DPhysicsRoundedRect groundRect;

	private ParticleSystem dustParticle;

	private ParticleSystem dustParticleFar;

	[SerializeField]
	private GameObject dustParticlePrefab;

	[SerializeField]
	private GameObject dustParticle2Prefab;

	[SerializeField]
	private AnimationData animData;

	private ShakableCamera shakeCam;

	[SerializeField]
	private SpikeAttack spikePrefab;
}
