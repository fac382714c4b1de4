using System;
using BoplFixedMath;

/// <summary>
/// A punch hitbox, placed relative to the player facing right: pos is its centre, size its
/// width and height.
/// </summary>
[Serializable]
public struct RectangleF
{
	public Vec2 pos;
	public Vec2 size;
}
