using BoplFixedMath;
using UnityEngine;

/// <summary>
/// Snapshot of the casting player that SlimeController hands to an ability when it is entered.
/// </summary>
public struct PlayerInfo
{
	public int playerId;
	public Material playerMaterial;
	public SlimeController slimeController;
	public int AbilityButtonUsedIndex012;
	public Vec2 position;
	public Fix rotation;
	public Fix radius;
	public Vec2 selfImposedVelocity;
	public Vec2 externalVelocity;
	public Vec2 forwardsVector;
	public Vec2 upVector;
	public bool isFacingRight;
	public bool isGrounded;
	public Fix groundedSpeed;
	public Fix groundedLocalPosition;
	public StickyRoundedRectangle currentlyAttachedGround;
	public Sprite EntrySprite;
	public RopeBody ropeBody;
	public bool topAttachment;
	public PhysicsParent playerToUseRopeOn;
	public bool useRopeOnOtherPlayer;
}
