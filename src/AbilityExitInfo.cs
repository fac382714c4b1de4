using BoplFixedMath;
using UnityEngine;

/// <summary>
/// What an ability hands back to the player when it ends: where the player is, how it moves and
/// what it stands on.
/// </summary>
public struct AbilityExitInfo
{
	public Vec2 position;
	public Vec2 selfImposedVelocity;
	public Vec2 externalVelocity;
	public Fix groundedSpeed;
	public Fix groundedLocalPosition;
	public Fix radius;
	public bool isGrounded;
	public bool justlanded;
	public bool isFacingRight;
	public bool enterJump;
	public bool enterTurn;
	public StickyRoundedRectangle currentlyAttachedGround;
	public Sprite lastSprite;
	public RopeBody ropeAttachment;
	public bool topAttachment;
	public bool isDead;
	public int killerId;
	public CauseOfDeath causeOfDeath;
}
