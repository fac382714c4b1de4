using BoplFixedMath;

/// <summary>
/// A box grown by radius on every side, with rounded corners.
/// </summary>
public struct RoundedRect : IShape
{
	public Box box;
	public Fix radius;
	public int layer;

	public Vec2 Pos()
	{
		return box.center;
	}

	public int Layer()
	{
		return layer;
	}

	public void Translate(Vec2 delta)
	{
		box.center += delta;
	}

	public void SetRotation(Fix rotation)
	{
		box.SetRotation(rotation);
	}

	public bool OverlapPoint(Vec2 point)
	{
		return PhysTools.OverlapPoint(this, point);
	}

	/// <summary>
	/// The closest point on the outline. Points inside the inner box go to the top or bottom face.
	/// </summary>
	public Vec2 GetClosestPoint(Vec2 p)
	{
		Vec2 right = box.right * box.inverseExtents.x;
		Vec2 up = box.up * box.inverseExtents.y;
		Fix x = Vec2.Dot(box.right, right);
		Fix y = Vec2.Dot(box.up, up);
		Fix a = Vec2.Dot(p - box.center, right);
		Fix b = Vec2.Dot(p - box.center, up);
		if (a <= -x || a >= x)
		{
			Vec2 side = a <= -x ? -box.right : box.right;
			if (b >= y || b <= -y)
			{
				Vec2 corner = box.center + side + (b >= y ? box.up : -box.up);
				return corner + Vec2.NormalizedSafe(p - corner) * radius;
			}
			return box.center + side + right * (a <= -x ? -radius : radius) + up * b;
		}
		if (b >= Fix.Zero)
		{
			return box.center + right * a + up * (y + radius);
		}
		return box.center + right * a - up * (y + radius);
	}
}
