using BoplFixedMath;

public struct Circle : IShape
{
	public Vec2 center;
	public Fix radius;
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

	/// <summary>
	/// A circle looks the same at every rotation, so there is nothing to turn.
	/// </summary>
	public void SetRotation(Fix rotation)
	{
	}

	public bool OverlapPoint(Vec2 point)
	{
		return PhysTools.OverlapPoint(this, point);
	}
}
