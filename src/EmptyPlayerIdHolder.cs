/*
 * Unity component that stores a player id and material and hands them out.
 */
using UnityEngine;

public class EmptyPlayerIdHolder : MonoBehaviour, IPlayerIdHolder
{
	/// <summary>
	/// Stays 1 until SetPlayerId overwrites it.
	/// </summary>
	public int id = 1;

	public Material material;

	public int GetPlayerId()
	{
		return id;
	}

	public Material GetPlayerMaterial()
	{
		return material;
	}

	public void SetPlayerId(int id)
	{
		this.id = id;
	}
}
