using BoplFixedMath;

/// <summary>
/// One contact as seen by pp: collider, colliderPP and colliderImpactVelocity describe the other
/// body.
/// </summary>
public struct CollisionInformation
{
	public PhysicsParent pp;
	public PhysicsParent colliderPP;
	public IShape collider;
	public int layer;
	public Vec2 contactPoint;
	public Vec2 normal;
	public Fix penetration;
	public Vec2 colliderImpactVelocity;
}
