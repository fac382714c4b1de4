/*
 * Fires from a point along a direction and reports through the ref hasFired.
 */
using BoplFixedMath;

public interface IGun
{
	void Shoot(Vec2 firepointFIX, Vec2 directionFIX, ref bool hasFired, int playerId, bool alreadyHitWater = false);
}
