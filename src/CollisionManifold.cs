/*
 * One contact between two colliders given by index: normal, depth, point.
 */
using BoplFixedMath;

public struct CollisionManifold
{
	public int colliderIndexA;
	public int colliderIndexB;
	public Vec2 normal;
	public Fix penetration;
	public Vec2 contactPoint;
}
