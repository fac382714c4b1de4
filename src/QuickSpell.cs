/*
 * Runs a short casting ability. On entry it takes over the player's position, material and physics
 * and plays a cast animation. When that animation ends, it spawns the configured spell at the
 * player's scaled offset, then plays an exit animation and hands the player's state back through
 * ExitAbility. A spawned spell gets the player's id and scale. When a Revive component is present,
 * the spawn is kept inside the camera bounds and passed to Revive as the revive marker.
 */
using System;
using BoplFixedMath;
using UnityEngine;
using UnityEngine.Events;

public class QuickSpell : MonoUpdatable, IAbilityComponent
{
	public void OnScaleChanged(Fix scaleMultiplier)
	{
	}

	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		this.animator = base.GetComponent<SpriteAnimator>();
		this.spriteRen = base.GetComponent<SpriteRenderer>();
		this.body = base.GetComponent<PlayerBody>();
		this.ability = base.GetComponent<Ability>();
		this.physics = base.GetComponent<PlayerPhysics>();
		this.smallCollider = base.GetComponent<DPhysicsCircle>();
	}

	public void OnEnterAbility()
	{
		// Player info must be read first, because material, physics sync and position all come
		// from it.
		this.playerInfo = this.ability.GetPlayerInfo();
		this.player = PlayerHandler.Get().GetPlayer(this.playerInfo.playerId);
		this.spriteRen.material = this.playerInfo.playerMaterial;
		this.physics.SyncPhysicsTo(this.playerInfo);
		this.smallCollider.UpdatePhysicsPositions();
		this.body.position = this.playerInfo.position + this.EnterAbilityOffset;
		base.transform.position = (Vector3)this.body.position;
		this.physics.UnGround(true, true);
		this.body.selfImposedVelocity = Vec2.zero;
		this.body.externalVelocity = Vec2.zero;
		// Cast runs only when castAir finishes, and Cast chains the exit animation to
		// EmptyExitInfo, so the ability ends without outside calls.
		this.animator.beginAnimThenDoAction(this.animData.GetAnimation("castAir"), new Action(this.Cast));
		bool hasEnterAudio = !string.IsNullOrEmpty(this.AudioToPlayOnEnter);
		if (hasEnterAudio)
		{
			AudioManager.Get().Play(this.AudioToPlayOnEnter);
		}
	}

	public void ExitAbility(AbilityExitInfo exitInfo)
	{
		// Rotation is reset and the body ungrounded before the exit state is read, so the player
		// leaves upright.
		this.body.rotation = Fix.Zero;
		this.physics.UnGround(true, false);
		exitInfo.groundedSpeed = this.physics.groundedSpeed;
		exitInfo.isGrounded = this.physics.IsGrounded();
		exitInfo.position = this.body.position + this.ExitAbilityOffset;
		exitInfo.selfImposedVelocity = this.body.selfImposedVelocity;
		exitInfo.externalVelocity = this.body.externalVelocity;
		exitInfo.currentlyAttachedGround = this.physics.getAttachedGround();
		exitInfo.groundedLocalPosition = this.physics.LocalPlatformPos;
		exitInfo.radius = this.physics.radius;
		exitInfo.lastSprite = null;
		this.ability.ExitAbility(exitInfo);
	}

	private void Cast()
	{
		GameObject spellInstance = null;
		Revive revive = base.GetComponent<Revive>();
		bool hasSpell = this.spell != null;
		if (hasSpell)
		{
			// The offset is multiplied by the player's scale, so a larger player casts farther
			// from its body.
			Vec2 spawnPosition = this.body.position + this.shockwaveOffset * this.player.Scale;
			bool clampToCamera = revive != null;
			if (clampToCamera)
			{
				// Revive markers are clamped to stay 2 units inside the camera's max bounds.
				spawnPosition = SceneBounds.ClampInsideCameraMaxBounds(spawnPosition, new Vec2((Fix)2L, (Fix)2L));
			}
			spellInstance = FixTransform.InstantiateFixed(this.spell, spawnPosition);
			IPlayerIdHolder playerIdHolder = spellInstance.GetComponent<IPlayerIdHolder>();
			if (playerIdHolder != null)
			{
				playerIdHolder.SetPlayerId(this.playerInfo.playerId);
			}
			IPhysicsCollider physicsCollider = spellInstance.GetComponent<IPhysicsCollider>();
			// Colliders of revive markers are not scaled and keep the prefab size.
			bool scaleCollider = physicsCollider != null && !base.GetComponent<Revive>();
			if (scaleCollider)
			{
				physicsCollider.Scale = this.player.Scale;
			}
			Shockwave shockwave = spellInstance.GetComponent<Shockwave>();
			if (shockwave != null)
			{
				shockwave.SetScale(this.player.Scale);
			}
		}
		UnityEvent unityEvent = this.spellFunc;
		if (unityEvent != null)
		{
			unityEvent.Invoke();
		}
		bool hasRevive = revive != null;
		if (hasRevive)
		{
			revive.SetReviveFlag(spellInstance);
		}
		// Cast particles spawn at the same scaled offset from the transform; their size follows
		// the player's scale only when scaleParticleSize is on.
		this.ParticleOnCast = Instantiate<ParticleSystem>(this.ParticleCastPrefab, base.transform.position + (Vector3)(this.player.Scale * this.shockwaveOffset), Quaternion.identity);
		bool scaleParticles = this.ParticleOnCast != null && this.scaleParticleSize;
		if (scaleParticles)
		{
			this.ParticleOnCast.transform.localScale = this.ParticleCastPrefab.transform.localScale * (float)this.player.Scale;
		}
		bool hasCastAudio = !string.IsNullOrEmpty(this.AudioToPlayOnCast);
		if (hasCastAudio)
		{
			AudioManager.Get().Play(this.AudioToPlayOnCast);
		}
		this.animator.beginAnimThenDoAction(this.animData.GetAnimation("exit"), new Action(this.EmptyExitInfo));
	}

	private void EmptyExitInfo()
	{
		this.ExitAbility(default(AbilityExitInfo));
	}

	public override void Init()
	{
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
	}

	[SerializeField]
	private AnimationData animData;

	[SerializeField]
	private GameObject spell;

	[SerializeField]
	private UnityEvent spellFunc;

	[SerializeField]
	private Vec2 ExitAbilityOffset;

	[SerializeField]
	private Vec2 EnterAbilityOffset;

	[SerializeField]
	private Vec2 shockwaveOffset;

	[SerializeField]
	private bool offsetParticle;

	[SerializeField]
	private ParticleSystem ParticleCastPrefab;

	private ParticleSystem ParticleOnCast;

	[SerializeField]
	private string AudioToPlayOnCast;

	[SerializeField]
	private string AudioToPlayOnEnter;

	private PlayerInfo playerInfo;

	private SpriteAnimator animator;

	private SpriteRenderer spriteRen;

	private PlayerBody body;

	private Ability ability;

	private PlayerPhysics physics;

	private DPhysicsCircle smallCollider;

	private Player player;

	public bool scaleParticleSize = true;
}
