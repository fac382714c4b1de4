/*
 * Two fixed-point vectors held together, set in order by the constructor.
 */
using BoplFixedMath;

public struct Vec2Pair
{
	public Vec2 a;
	public Vec2 b;

	public Vec2Pair(Vec2 a, Vec2 b)
	{
		this.a = a;
		this.b = b;
	}
}
