using BoplFixedMath;

/// <summary>
/// min and max are fixed-point Vec2 values, not Unity vectors.
/// </summary>
public struct AABB
{
	public int id;
	public Shape shape;
	public int layer;
	public Vec2 min;
	public Vec2 max;
}
