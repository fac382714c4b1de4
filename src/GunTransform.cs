/*
 * Turns the player into a gun. On entry the transform animation plays; if the player is airborne,
 * velocity drops to a tenth and gravity nearly vanishes. While the ability button is held, the aim
 * follows the stick. On release, Fire shoots once, restores gravity and applies knockback. After
 * firing, the ability ends when the fire animation finishes or when the body lands. `hasFired`
 * gates Fire and is passed to the gun by reference.
 */
using UnityEngine;
using BoplFixedMath;

[RequireComponent(typeof(Ability))]
public class GunTransform : MonoUpdatable, IAbilityComponent
{
	public AnimationData animData;

	PlayerInfo playerInfo;
	Player player;
	bool hasFired;

	IGun gun;
	SpriteAnimator animator;
	SpriteRenderer spriteRen;
	PlayerBody body;
	Ability ability;
	PlayerPhysics physics;

	public Vec2 FirepointOffset;
	/// <summary>
	/// The share of each aerial-movement change that is kept after firing: 0.5 keeps half.
	/// </summary>
	public Fix airealControlBlend = (Fix)0.5f;
	public Fix KnockBack = (Fix)0.2;

	DPhysicsBox hurtbox;
	/// <summary>
	/// Replaced on entry by the player's forward vector.
	/// </summary>
	Vec2 inputVector = new Vec2((Fix)0L, (Fix)1L);
    public string prepareToShootSoundName = "prepareToShoot";
	/// <summary>
	/// Speed cap that applies only while aiming, before the shot.
	/// </summary>
	public Fix maxSlowMoSpeed = (Fix)9f;
    public override void Init()
    {
    }
    public void OnScaleChanged(Fix scaleMultiplier)
	{
		// Keeps the fire point at the same relative spot when the player is resized.
		FirepointOffset *= scaleMultiplier;
    }
	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		gun = GetComponent<IGun>();
		animator = GetComponent<SpriteAnimator>();
		spriteRen = GetComponent<SpriteRenderer>();
		body = GetComponent<PlayerBody>();
		ability = GetComponent<Ability>();
		physics = GetComponent<PlayerPhysics>();
		hurtbox = GetComponent<DPhysicsBox>();
	}

	public void OnEnterAbility()
	{
        playerInfo = ability.GetPlayerInfo();
		player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);
		spriteRen.material = playerInfo.playerMaterial;
		physics.SyncPhysicsTo(playerInfo);
		hurtbox.UpdatePhysicsPositions();
		body.rotation = Fix.Zero;
		body.externalVelocity = Vec2.zero;
		animator.beginAnimThenPlayAnim(animData.GetAnimation("gunTransform"), animData.GetAnimation("gunTransformLoop"));
		if(!playerInfo.isGrounded)
		{
			physics.gravity_modifier = (Fix)0.03f;
			body.selfImposedVelocity = playerInfo.selfImposedVelocity * (Fix)0.1f;
			body.externalVelocity = playerInfo.externalVelocity * (Fix)0.1f;
		}
		inputVector = playerInfo.forwardsVector;
		hasFired = false;
		body.rotation = Fix.Zero;
        AudioManager.Get().Play(prepareToShootSoundName);
    }

	public void ExitAbility(AbilityExitInfo exitInfo)
	{
		body.rotation = Fix.Zero;
		physics.UnGround(true, false);
		exitInfo.groundedSpeed = physics.groundedSpeed;
		exitInfo.isGrounded = physics.IsGrounded();
		exitInfo.isFacingRight = inputVector.x >= Fix.Zero;
		exitInfo.position = body.position;
		exitInfo.selfImposedVelocity = body.selfImposedVelocity;
		exitInfo.externalVelocity = body.externalVelocity;
		exitInfo.currentlyAttachedGround = physics.getAttachedGround();
        exitInfo.lastSprite = spriteRen.sprite;
		exitInfo.groundedLocalPosition = physics.LocalPlatformPos;
		exitInfo.radius = physics.radius;
		ability.ExitAbility(exitInfo);
	}

	private void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere((Vector2)(transform.position + (float)FirepointOffset.y * transform.up + (float)FirepointOffset.x * transform.right), 0.3f);
	}
	private Vec2 CurrentFirePoint()
	{
		// The offset is applied along the body's own axes, so it turns with the aim.
		return body.position + FirepointOffset.y * body.up + FirepointOffset.x * body.right;
	}
    void EmptyExitAbility()
    {
		ExitAbility(new AbilityExitInfo());
    }
	void Fire(Vec2 inputVector)
	{
		hasFired = true;
		animator.beginAnimThenDoAction(animData.GetAnimation("gunTransformFire"), EmptyExitAbility);
		// Turns the aim 90° counterclockwise to get the body's up. An aim of (1,0) gives an up of
		// (0,1).
		Vec2 gunRotationDir = new Vec2(-inputVector.y, inputVector.x);
		body.up = gunRotationDir;
		Vec2 firepoint = CurrentFirePoint();
		// Normalized only after the fire point is taken. NormalizedSafe handles a zero aim.
		inputVector = Vec2.NormalizedSafe(inputVector);

        gun.Shoot(firepoint, inputVector, ref hasFired, playerInfo.playerId, false);
        physics.gravity_modifier = Fix.One;
		if(physics.IsGrounded())
		{
			// On the ground, knockback is opposite the ground's current normal and the player is
			// then ungrounded. In the air, it is opposite the aim.
			body.selfImposedVelocity = -physics.getAttachedGround().currentNormal(body) * KnockBack;
            physics.UnGround(true, false);
        }
		else
		{
			body.selfImposedVelocity = -inputVector * KnockBack;
		}
	}

	public override void UpdateSim(Fix simDeltaTime)
	{
		Vec2 input = player.AimVector();
		Fix inputMagnitude = Vec2.Magnitude(input);
		// Dividing by the magnitude normalizes the aim. Input inside the deadzone keeps the last
		// direction.
		if(inputMagnitude > Constants.DEADZONE)
		{
			inputVector = input / inputMagnitude;
		}
		if(physics.IsGrounded())
		{
			physics.Move(Vec2.zero, simDeltaTime, true);
        }
		// Releasing the button fires, at most once per entry.
		if(!player.AbilityButtonIsDown(playerInfo.AbilityButtonUsedIndex012) && !hasFired)
		{
			Fire(inputVector);
		}
		if(!gameObject.activeInHierarchy) //if the player died this frame
		{
			return;
		}

		Debug.DrawRay((Vector3)CurrentFirePoint(), ((Vector3)inputVector).normalized * 20);

		if(physics.IsGrounded())
		{
			// The player leaves the ground if still moving or if the ground is gone or disabled.
			if(Vec2.SqrMagnitude(body.selfImposedVelocity) > (Fix)0.000001f || physics.getAttachedGround() == null || !physics.getAttachedGround().isActiveAndEnabled)
			{
				physics.gravity_modifier = (Fix)0.03f;
				physics.UnGround(true, false);
			}
		}
		if(!physics.IsGrounded())
		{
			physics.AddGravityFactor();

			if(physics.VelocityBasedRaycasts(true, simDeltaTime) && hasFired) //the gun has fired, and we've stopped moving, so exit
			{
				// Exits with `justlanded` set, carrying the landing state over.
				AbilityExitInfo info = new AbilityExitInfo();
				body.rotation = Fix.Zero;
				info.justlanded = true;
				info.groundedSpeed = physics.groundedSpeed;
				info.isGrounded = physics.IsGrounded();
				info.isFacingRight = inputVector.x >= Fix.Zero;
				info.position = body.position;
				info.externalVelocity = body.externalVelocity;
				info.selfImposedVelocity = body.selfImposedVelocity;
				info.currentlyAttachedGround = physics.getAttachedGround();
				info.lastSprite = spriteRen.sprite;
				info.groundedLocalPosition = physics.LocalPlatformPos;
				info.radius = physics.radius;
				ability.ExitAbility(info);
			}
		}
		if(!hasFired)
		{
			Vec2 gunRotationDir = new Vec2(-inputVector.y, inputVector.x);
			body.up = gunRotationDir;
			// While aiming, the body keeps facing the aim and its speed is capped at
			// `maxSlowMoSpeed`.
			if(Vec2.Magnitude(body.selfImposedVelocity) > maxSlowMoSpeed)
			{
				body.selfImposedVelocity = Vec2.Normalized(body.selfImposedVelocity) * maxSlowMoSpeed;
			}
		}
		else
		{
			
			Vec2 selfVel = body.selfImposedVelocity;
			Fix horizontalInput = player.HorizontalAxis();
			physics.AirealMovement(horizontalInput, simDeltaTime);
			Vec2 newSelfVel = body.selfImposedVelocity;
			// After firing, the player gets a weakened version of normal air control.
			body.selfImposedVelocity = Vec2.Lerp(selfVel, newSelfVel, airealControlBlend);
		}
		// Every update also caps speed at the player's normal movement speed.
		if(Vec2.Magnitude(body.selfImposedVelocity) > physics.Speed)
		{
			body.selfImposedVelocity = Vec2.Normalized(body.selfImposedVelocity) * physics.Speed;
		}
		if(physics.IsGrounded())
		{
			physics.DropPlatformTest();
		}
	}
}
