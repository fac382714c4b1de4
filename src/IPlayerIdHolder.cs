/*
 * Holds a settable player id and supplies that player's material.
 */
using UnityEngine;

public interface IPlayerIdHolder
{
	int GetPlayerId();
	Material GetPlayerMaterial();
	void SetPlayerId(int id);
}
