/*
 * Assigns character colours to players. playerPos maps each player id, from 1 to MAX_PLAYERS, to
 * an index in colors, and colorTaken marks the colours that players have locked in. Browsing with
 * NextPos and PrevPos wraps around the list and skips locked colours. Locking a colour moves every
 * other player browsing that colour to the next free one.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorPool : MonoBehaviour
{
	public List<Material> colors;

	private int[] playerPos;

	private bool[] colorTaken;

	public Material GetMaterial(int playerId)
	{
		return colors[playerPos[playerId]];
	}

	public void SelectColor(int playerId)
	{
		colorTaken[playerPos[playerId]] = true;
		int takenCount = 0;
		for (int i = 0; i < colorTaken.Length; i++)
		{
			if (colorTaken[i])
			{
				takenCount++;
			}
		}
		// When every colour is locked, nobody is moved, because NextPos would find no free slot.
		if (takenCount >= colors.Count)
		{
			return;
		}
		for (int j = 1; j < playerPos.Length; j++)
		{
			if (playerPos[j] == playerPos[playerId] && j != playerId)
			{
				NextPos(j);
			}
		}
	}

	public void DeselectColor(int playerId)
	{
		colorTaken[playerPos[playerId]] = false;
	}

	/// <summary>
	/// Skips taken colours; if all colours are taken the player stays where it is.
	/// </summary>
	public void NextPos(int playerId)
	{
		int colorIndex = (playerPos[playerId] + 1) % colors.Count;
		int steps = 0;
		while (colorTaken[colorIndex] && steps < colors.Count)
		{
			colorIndex = (colorIndex + 1) % colors.Count;
			steps++;
		}
		if (!colorTaken[colorIndex])
		{
			playerPos[playerId] = colorIndex;
		}
	}

	public int PlayerPos(int id)
	{
		return playerPos[id];
	}

	public void SetPlayerPos(int id, int pos)
	{
		// Steps forward until pos is reached. This ends only if pos is free or already current.
		while (playerPos[id] != pos)
		{
			NextPos(id);
		}
	}

	public void PrevPos(int playerId)
	{
		// Adding colors.Count keeps the modulo non-negative. For example, with 4 colours, position
		// 0 steps back to (0+4-1)%4 = 3.
		int colorIndex = (playerPos[playerId] + colors.Count - 1) % colors.Count;
		int steps = 0;
		while (colorTaken[colorIndex] && steps < colors.Count)
		{
			colorIndex = (colorIndex + colors.Count - 1) % colors.Count;
			steps++;
		}
		if (!colorTaken[colorIndex])
		{
			playerPos[playerId] = colorIndex;
		}
	}

	private void Start()
	{
		colorTaken = new bool[colors.Count];
		playerPos = new int[Constants.MAX_PLAYERS + 1];
		for (int i = 1; i < Constants.MAX_PLAYERS + 1; i++)
		{
			// Starting colours wrap around. For example, with 8 players and 4 colours, player 5
			// starts on index 0, the same as player 1.
			playerPos[i] = (i - 1) % colors.Count;
		}
		for (int j = 0; j < colorTaken.Length; j++)
		{
			colorTaken[j] = false;
		}
	}
}
