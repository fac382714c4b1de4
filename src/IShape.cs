/*
 * Minimal shape queries: position, layer, and whether a point lies inside.
 */
using BoplFixedMath;

public interface IShape
{
	Vec2 Pos();
	int Layer();
	bool OverlapPoint(Vec2 point);
}
