/*
 * Describes one raycast hit; a nearDist of Fix.MaxValue marks no hit, as set by Empty and tested
 * by the bool conversion.
 */
using BoplFixedMath;
public struct RaycastInformation
{
	public Vec2 nearPos;
	
	public Vec2 farPos;
	
	public BoplFixedMath.Fix nearDist;

	public BoplFixedMath.Fix farDist;
	
	public int layer;

	public PhysicsParent pp;

	public static implicit operator bool(RaycastInformation hit)
	{
		return hit.nearDist != BoplFixedMath.Fix.MaxValue;
	}

	public bool HitSomething()
	{
		return this;
	}

	public static RaycastInformation Empty()
	{
		return new RaycastInformation
		{
			nearDist = BoplFixedMath.Fix.MaxValue,
		};
	}
}
