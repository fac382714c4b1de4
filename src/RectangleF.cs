using System;
using BoplFixedMath;

/// <summary>
/// A punch hitbox, placed relative to the player facing right.
/// </summary>
[Serializable]
public struct RectangleF
{
	public Vec2 pos;
}
