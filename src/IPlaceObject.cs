/*
 * Places an object on a ground for a player and can adjust exit info.
 */
using UnityEngine;

public interface IPlaceObject
{
	AbilityExitInfo ModifyExitInfo(AbilityExitInfo info);
	GameObject Place(int playerId, StickyRoundedRectangle ground);
}
