using BoplFixedMath;

/// <summary>
/// Oriented box. right and up are the half-extent vectors (unit axis times extent), so the
/// corners are center ± right ± up; inverseExtents holds 1/extent on each axis.
/// </summary>
public struct Box : IShape
{
	public Vec2 center;
	public Vec2 right;
	public Vec2 up;
	public Vec2 inverseExtents;
	public int layer;

	public Vec2 Pos()
	{
		return center;
	}

	public int Layer()
	{
		return layer;
	}

	public void Translate(Vec2 delta)
	{
		center += delta;
	}

	public void SetRotation(Fix rotation)
	{
		// An inverse extent of zero stands for a zero extent.
		Vec2 dir = new Vec2(rotation);
		right = dir * (inverseExtents.x == Fix.Zero ? Fix.Zero : Fix.One / inverseExtents.x);
		up = Vec2.MulByI(dir) * (inverseExtents.y == Fix.Zero ? Fix.Zero : Fix.One / inverseExtents.y);
	}

	public void UpdateExtents(Vec2 newExtents)
	{
		right = right * inverseExtents.x * newExtents.x;
		up = up * inverseExtents.y * newExtents.y;
		inverseExtents = new Vec2(Fix.Abs(Fix.One / newExtents.x), Fix.Abs(Fix.One / newExtents.y));
	}

	public bool OverlapPoint(Vec2 point)
	{
		return PhysTools.OverlapPoint(this, point);
	}
}
