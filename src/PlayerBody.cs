/*
 * Moves a player body in fixed-point steps by the sum of a self-imposed velocity and a decaying
 * external velocity, and couples the body to an optional rope. UpdateSim integrates position, lets
 * a jump release the rope, and splits the distance correction between the player and the rope end.
 * LateUpdateSim drops over-stretched ropes and passes the velocity change since the last snapshot,
 * plus gravity, to the rope as force. AttachRope and EnterAbilityClearRope retake that snapshot.
 */
using System;
using BoplFixedMath;
using UnityEngine;

[RequireComponent(typeof(FixTransform))]
public class PlayerBody : MonoUpdatable
{
	public bool simulated = true;

	/// <summary>
	/// Rope-end mass while airborne; a value of zero is replaced by 0.5 when passed to SetMass01.
	/// </summary>
	public Fix RopePlayerMass01 = 0.5;

	public Vec2 selfImposedVelocity;

	public Vec2 externalVelocity;

	[HideInInspector]
	public Vec2 prevPosition;

	private FixTransform fixTransform;

	private IPlayerIdHolder idHolder;

	private PlayerPhysics physics;

	private Vec2 prevPlayerVel;

	private Vec2 prevImposedVel;

	private Vec2 prevExternalVel;

	[NonSerialized]
	public Vec2 extraSwingForce;

	public RopeBody ropeBody;

	public bool topAttachment;

	public bool ignoreGravityWhenRoped;

	public Vec2 Velocity
	{
		get
		{
			return externalVelocity + selfImposedVelocity;
		}
	}

	public Vec2 position
	{
		get
		{
			return fixTransform.position;
		}
		set
		{
			fixTransform.position = value;
		}
	}

	public Fix rotation
	{
		get
		{
			return fixTransform.rotation;
		}
		set
		{
			fixTransform.rotation = value;
		}
	}

	public Vec2 up
	{
		get
		{
			return fixTransform.up;
		}
		set
		{
			fixTransform.up = value;
		}
	}

	public Vec2 right
	{
		get
		{
			return fixTransform.right;
		}
		set
		{
			fixTransform.right = value;
		}
	}

	public FixTransform fixtrans
	{
		get
		{
			return fixTransform;
		}
	}

	/// <summary>
	/// PlayerPhysics may be absent; the code below checks it for null.
	/// </summary>
	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		fixTransform = GetComponent<FixTransform>();
		idHolder = GetComponent<IPlayerIdHolder>();
		physics = GetComponent<PlayerPhysics>();
	}

	public override void Init()
	{
		prevPlayerVel = Velocity;
		prevImposedVel = selfImposedVelocity;
		prevExternalVel = externalVelocity;
	}

	public override bool IsEnabled()
	{
		return base.IsEnabled() && simulated;
	}

	public void AddForce(Vec2 force)
	{
		// External velocity shrinks by 5% per UpdateSim call, so about half of a push remains
		// after 14 calls.
		externalVelocity += force * 35L;
	}

	public override void LateUpdateSim(Fix SimDeltaTime)
	{
		if (ropeBody != null && !ropeBody.enabled)
		{
			ropeBody = null;
		}
		else if (ropeBody != null && ropeBody.enabled)
		{
			for (int i = 0; i < ropeBody.segmentCount - 2; i++)
			{
				// Squared segment lengths are compared with maxStretchLength, and the first
				// over-stretched pair detaches the player.
				if (Vec2.SqrMagnitude(ropeBody.segment[i] - ropeBody.segment[i + 1]) > DetPhysics.Get().maxStretchLength)
				{
					AttachRope(null, topAttachment);
					break;
				}
			}
		}
		if (ropeBody != null && ropeBody.enabled)
		{
			// Zeroing y under ignoreGravityWhenRoped removes both gravity and the vertical imposed
			// change.
			Vec2 imposedChange = selfImposedVelocity - prevImposedVel;
			imposedChange += Vec2.down * DetPhysics.Get().playerGravity;
			Vec2 externalChange = externalVelocity - prevExternalVel;
			if (ignoreGravityWhenRoped)
			{
				imposedChange.y = Fix.Zero;
			}
			ropeBody.SetForce(imposedChange + externalChange + extraSwingForce, topAttachment);
			extraSwingForce = Vec2.zero;
		}
		prevPosition = fixtrans.position;
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
		if (ropeBody != null && ropeBody.enabled)
		{
			Player player = PlayerHandler.Get().GetPlayer(idHolder.GetPlayerId());
			// Pressing jump while airborne releases the owner's rope and launches the player with
			// the rope end's last-step velocity.
			if (player.Id == ropeBody.ownerId && ((physics != null && !physics.IsGrounded() && !physics.jumpedThisFrame) || physics == null) && player.jumpButton_PressedThisFrame())
			{
				int endIndex = (topAttachment ? 0 : (ropeBody.segmentCount - 1));
				selfImposedVelocity = (ropeBody.segment[endIndex] - ropeBody.segmentPrev[endIndex]) / GameTime.FixedTimeStep;
				AttachRope(null, topAttachment);
				AudioManager.Get().Play("hookshotLetGo");
			}
		}
		if (ropeBody != null && !ropeBody.enabled)
		{
			ropeBody = null;
		}
		if (ropeBody != null && ropeBody.enabled)
		{
			position += Velocity * GameTime.FixedDeltaTime(idHolder, SimDeltaTime);
			if (ropeBody.hasBeenDettached)
			{
				int endIndex = (topAttachment ? 0 : (ropeBody.segmentCount - 1));
				ropeBody.segment[endIndex] = position;
				AttachRope(null, topAttachment);
			}
			else if (!ropeBody.hookHasArrived)
			{
				// While the hook is still flying, the rope end follows the player at full mass and
				// with no force.
				int endIndex = (topAttachment ? 0 : (ropeBody.segmentCount - 1));
				ropeBody.segment[endIndex] = position;
				ropeBody.SetTimeInAir(Fix.Zero, topAttachment);
				ropeBody.SetMass01(Fix.One, topAttachment, Fix.One);
				ropeBody.SetForce(Vec2.zero, topAttachment);
			}
			else if (physics != null && physics.IsGrounded())
			{
				// On the ground, mass eases from 1 to 0.9 over the first unit of
				// timeSinceHookArrived.
				Fix mass = Fix.Lerp(Fix.One, 0.9, Fix.Clamp01(ropeBody.timeSinceHookArrived));
				ropeBody.SetTimeInAir(Fix.Zero, topAttachment);
				ropeBody.SetMass01(mass, topAttachment, Fix.One);
				ropeBody.SetForce(Vec2.zero, topAttachment);
			}
			else
			{
				int endIndex = (topAttachment ? 0 : (ropeBody.segmentCount - 1));
				Fix airTime = ((!topAttachment) ? (ropeBody.timeInAir_end += SimDeltaTime) : (ropeBody.timeInAir_start += SimDeltaTime));
				ropeBody.SetMass01((RopePlayerMass01 == Fix.Zero) ? 0.5 : RopePlayerMass01, topAttachment, Fix.One);
				// The player's share rises from 0 to 1 over 0.5 of air time.
				Fix playerShare = Fix.Clamp01(airTime * 2L);
				if (ignoreGravityWhenRoped)
				{
					playerShare = Fix.One - RopePlayerMass01;
				}
				Vec2 toSegment = ropeBody.segment[endIndex] - position;
				Fix distance = Vec2.Magnitude(toSegment);
				if (distance != Fix.Zero)
				{
					// Splits the length error between the two ends. With separation 1, distance
					// 1.2 and share 0.25, the rope end moves 0.15 toward the player and the player
					// moves 0.05 toward it.
					Fix lengthError = ropeBody.segmentSeparation - distance;
					Vec2 direction = toSegment / distance;
					ropeBody.segment[endIndex] += lengthError * direction * (Fix.One - playerShare);
					position -= lengthError * direction * playerShare;
				}
			}
			prevPlayerVel = Velocity;
			prevImposedVel = selfImposedVelocity;
			prevExternalVel = externalVelocity;
		}
		else
		{
			position += Velocity * GameTime.FixedDeltaTime(idHolder, SimDeltaTime);
		}
		externalVelocity *= 0.95;
	}

	/// <summary>
	/// Hands the old rope end gravity force and a large air time, and detaches it when rope is
	/// null. It then snapshots velocities so that the new rope starts from zero change.
	/// </summary>
	public void AttachRope(RopeBody rope, bool topAttachment)
	{
		if (ropeBody != null)
		{
			ropeBody.SetForce(ignoreGravityWhenRoped ? Vec2.zero : (Vec2.down * DetPhysics.Get().ropeGravity), topAttachment);
			ropeBody.SetTimeInAir(100L, topAttachment);
			if (rope == null)
			{
				ropeBody.Dettach(topAttachment);
			}
			else
			{
				ropeBody.SetMass01((RopePlayerMass01 == Fix.Zero) ? 0.5 : RopePlayerMass01, topAttachment, Fix.One);
			}
		}
		prevPlayerVel = Velocity;
		prevImposedVel = selfImposedVelocity;
		prevExternalVel = externalVelocity;
		ropeBody = rope;
		this.topAttachment = topAttachment;
	}

	/// <summary>
	/// Drops the rope without calling into it, unlike AttachRope(null, ...).
	/// </summary>
	public void EnterAbilityClearRope()
	{
		prevPlayerVel = Velocity;
		prevImposedVel = selfImposedVelocity;
		prevExternalVel = externalVelocity;
		ropeBody = null;
	}
}
