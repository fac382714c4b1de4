using BoplFixedMath;

/// <summary>
/// Motion state of one collider. An inverse mass of zero is immovable; a negative one (a collider
/// without a BoplBody) is a trigger that is never resolved.
/// </summary>
public struct PhysicsBody
{
	public Vec2 velocity;
	public Fix angularVelocity;
	public Vec2 force;
	public Fix orientation;
	public Fix inverseMass;
	public Fix inverseMomentOfInertia;
	public Fix bounciness;
	public Fix staticFriction;
	public Fix dynamicFriction;
	public Fix airDrag;
	public Fix rotationalDrag;
	public Fix gravityScale;
	public CompositeBody compositeParent;
	public Vec2 relativePos;
	public Fix relativeOrientation;

	public bool IsComposite()
	{
		return compositeParent != null;
	}

	public bool SameCompositeAs(PhysicsBody other)
	{
		return compositeParent != null && compositeParent == other.compositeParent;
	}

	public bool IsTrigger()
	{
		return inverseMass < Fix.Zero;
	}
}
