/*
 * Flies a rope hook at a fixed velocity while dragging the nearest rope segments along with it,
 * and drops the whole rope once timeUntilFall passes. On collision it picks a target by physics
 * layer. It sticks to walls as a platform, passes the rope to a player's PlayerBody, or pins to
 * another object through the RopeAttachment on the same GameObject. Initialize must be called
 * before updates run, and it attaches the rope end to the hook itself. After a non-player hit,
 * only the hitbox and this component are destroyed, so that RopeAttachment keeps running on the
 * same object.
 */
using BoplFixedMath;
using UnityEngine;

public class RopeHook : MonoUpdatable, ICollisionCallback
{
	private DPhysicsCircle hitbox;

	private FixTransform fixTrans;

	public ParticleSystem onHitParticlePrefab;

	public int segmentsAffectedBySpeed = 8;

	public Fix segmentSpeedFalloff01;

	public Fix timeUntilFall;

	/// <summary>
	/// Time accumulated since the hook started flying; compared with timeUntilFall.
	/// </summary>
	private Fix timePassed;

	private Vec2 velocity;

	/// <summary>
	/// Id of the player at the rope's other end, whom the hook ignores on collision.
	/// </summary>
	private int endPlayerId;

	private bool topAttachment;

	private RopeBody ropeBody;

	private RopeAttachment ropeAttachment;

	private Rope rope;

	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		hitbox = GetComponent<DPhysicsCircle>();
		fixTrans = GetComponent<FixTransform>();
		ropeAttachment = GetComponent<RopeAttachment>();
		hitbox.RegisterCollisionCallback(this);
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
		if (this == null || IsDestroyed)
		{
			return;
		}
		ropeBody.SetTimeInAir(Fix.Zero, topAttachment);
		Fix falloff = segmentSpeedFalloff01;
		// Moves the segments behind the hook, starting at index segmentCount-2, by the hook's step
		// times a shrinking factor. With 20 segments, segmentsAffectedBySpeed 8 and a falloff of
		// 0.5, segments 18 down to 13 move by factors 0.5, 0.25 and so on down to 1/64.
		for (int i = 2; i < ropeBody.segmentCount && i < segmentsAffectedBySpeed; i++)
		{
			ropeBody.segment[ropeBody.segmentCount - i] += velocity * SimDeltaTime * falloff;
			falloff *= segmentSpeedFalloff01;
		}
		timePassed += SimDeltaTime;
		if (timePassed > timeUntilFall)
		{
			// On timeout, both rope and hook objects are destroyed and the rope body is disabled.
			// RopeAttachment then removes itself on its next step.
			Updater.DestroyFix(rope.gameObject);
			Updater.DestroyFix(base.gameObject);
			ropeBody.enabled = false;
			ropeBody.disabledThisFrame = true;
		}
		else
		{
			hitbox.position += velocity * SimDeltaTime;
		}
	}

	public void Initialize(RopeBody ropeBody, bool topAttachment, Vec2 velocity, Rope rope, int endPlayerId)
	{
		this.endPlayerId = endPlayerId;
		this.ropeBody = ropeBody;
		this.velocity = velocity;
		this.topAttachment = topAttachment;
		this.rope = rope;
		// The attachment sprite is black when Constants.leveltype is 0 and white otherwise.
		if ((int)Constants.leveltype == 0)
		{
			ropeAttachment.GetComponent<SpriteRenderer>().color = Color.black;
		}
		else
		{
			ropeAttachment.GetComponent<SpriteRenderer>().color = Color.white;
		}
		hitbox.ManualInit();
		// Until it hits something, the rope end follows the hook with zero offset.
		ropeAttachment.AttachToNonPlatform(fixTrans, Vec2.zero, ropeBody, topAttachment);
	}

	public void OnCollide(CollisionInformation collision)
	{
		if (this == null || IsDestroyed || ropeBody == null || !ropeBody.enabled)
		{
			return;
		}
		Vec2 attachPoint = collision.collider.Pos();
		// Terrain and wall hits count only if the hook's own position is inside the collider, and
		// then that position becomes the attach point. Other layers attach at the collider's
		// position.
		if (collision.layer == LayerMask.NameToLayer("LethalTerrain") || collision.layer == LayerMask.NameToLayer("NonLethalTerrain") || collision.layer == LayerMask.NameToLayer("wall"))
		{
			if (collision.collider.OverlapPoint(fixTrans.position))
			{
				attachPoint = fixTrans.position;
			}
			else
			{
				return;
			}
		}
		else
		{
			// Draws a cyan cross at the hook for 10 seconds; it appears only in the editor's debug
			// views.
			Debug.DrawRay((Vector3)fixTrans.position, Vector2.up * 2f, Color.cyan, 10f);
			Debug.DrawRay((Vector3)fixTrans.position, Vector2.right * 2f, Color.cyan, 10f);
			Debug.DrawRay((Vector3)fixTrans.position, -Vector2.up * 2f, Color.cyan, 10f);
			Debug.DrawRay((Vector3)fixTrans.position, -Vector2.right * 2f, Color.cyan, 10f);
		}
		if (collision.layer == LayerMask.NameToLayer("Player"))
		{
			IPlayerIdHolder playerIdHolder = collision.colliderPP.fixTrans.GetComponent<IPlayerIdHolder>();
			if (playerIdHolder == null)
			{
				return;
			}
			// Ignores the rope's owner and the player at the other end.
			if (playerIdHolder.GetPlayerId() == endPlayerId || playerIdHolder.GetPlayerId() == ropeBody.ownerId)
			{
				return;
			}
		}
		Instantiate(onHitParticlePrefab, (Vector2)collision.contactPoint, Quaternion.identity).transform.up = ((Vector2)base.transform.position - (Vector2)collision.contactPoint).normalized;
		if (rope != null)
		{
			rope.hookArrived = true;
		}
		if (collision.layer == LayerMask.NameToLayer("wall"))
		{
			ropeBody.mass_start = Fix.One;
			ropeBody.force_start = Vec2.zero;
			// The arrival timer is set only if it is still negative, so a later hit does not
			// restart it.
			if (ropeBody.timeSinceHookArrived < 0L)
			{
				ropeBody.timeSinceHookArrived = Fix.Zero;
			}
			AudioManager.Get().Play("hookshotOnHit");
			ropeAttachment.AttachToPlatform(fixTrans.position, collision.colliderPP.fixTrans.GetComponent<StickyRoundedRectangle>(), ropeBody, true);
		}
		else if (collision.layer == LayerMask.NameToLayer("Player"))
		{
			AudioManager.Get().Play("hookshotHitPlayer");
			PlayerBody playerBody = collision.colliderPP.fixTrans.GetComponent<PlayerBody>();
			if (playerBody == null)
			{
				ropeBody.mass_start = Fix.One;
				ropeBody.force_start = Vec2.zero;
				// Subtracts the parent's position and multiplies, as complex numbers, by a Vec2
				// built from the negated rotation. It then divides by Scale, giving the form
				// RopeAttachment expects to multiply back by up, right and Scale.
				Vec2 unScaledOffset = attachPoint - collision.colliderPP.fixTrans.position;
				Vec2 inverseRotation = new Vec2(-collision.colliderPP.fixTrans.rotation);
				unScaledOffset = Vec2.ComplexMul(unScaledOffset, inverseRotation) / collision.colliderPP.fixTrans.Scale;
				ropeAttachment.AttachToNonPlatform(collision.colliderPP.fixTrans, unScaledOffset, ropeBody, true);
				if (ropeBody.timeSinceHookArrived < 0L)
				{
					ropeBody.timeSinceHookArrived = Fix.Zero;
				}
			}
			else
			{
				// A player already holding a different rope has both of that rope's ends detached
				// first.
				if (playerBody.ropeBody != null && playerBody.ropeBody.number != ropeBody.number)
				{
					playerBody.ropeBody.Dettach(true);
					playerBody.ropeBody.Dettach(false);
					playerBody.ropeBody = null;
				}
				playerBody.AttachRope(ropeBody, true);
				if (ropeBody.timeSinceHookArrived < 0L)
				{
					ropeBody.timeSinceHookArrived = Fix.Zero;
				}
				// The rope now belongs to the player, so the whole hook object, including its
				// RopeAttachment, is removed.
				Updater.DestroyFix(base.gameObject);
				return;
			}
		}
		else if (collision.layer == LayerMask.NameToLayer("LethalTerrain") || collision.layer == LayerMask.NameToLayer("NonLethalTerrain") || collision.layer == LayerMask.NameToLayer("Projectile") || collision.layer == LayerMask.NameToLayer("item") || collision.layer == LayerMask.NameToLayer("RigidBodyAffector") || collision.layer == LayerMask.NameToLayer("orb"))
		{
			ropeBody.mass_start = Fix.One;
			ropeBody.force_start = Vec2.zero;
			AudioManager.Get().Play("hookshotOnHit");
			Vec2 unScaledOffset = attachPoint - collision.colliderPP.fixTrans.position;
			Vec2 inverseRotation = new Vec2(-collision.colliderPP.fixTrans.rotation);
			unScaledOffset = Vec2.ComplexMul(unScaledOffset, inverseRotation) / collision.colliderPP.fixTrans.Scale;
			ropeAttachment.AttachToNonPlatform(collision.colliderPP.fixTrans, unScaledOffset, ropeBody, true);
			// Null when the object has no BlackHole; RopeAttachment checks for null before
			// reeling.
			ropeAttachment.blackHole = collision.colliderPP.fixTrans.GetComponent<BlackHole>();
			if (ropeBody.timeSinceHookArrived < 0L)
			{
				ropeBody.timeSinceHookArrived = Fix.Zero;
			}
		}
		else
		{
			// Layers not listed above are ignored, and the hook keeps flying.
			return;
		}
		if (hitbox != null && !hitbox.IsDestroyed)
		{
			// Only the hitbox and this component are destroyed; the GameObject and its
			// RopeAttachment remain as the rope's anchor.
			Updater.DestroyFix(hitbox);
		}
		if (!IsDestroyed)
		{
			Updater.DestroyFix(this);
		}
	}

	public override void Init()
	{
	}
}
