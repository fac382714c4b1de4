/*
 * Asset holding a PlayerColor array, exposed through an indexer and a Length property.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PlayerColors", menuName = "Dynaslimes/PlayerColors", order = 1)]
public class PlayerColors : ScriptableObject
{
	public PlayerColor[] playerColors;
	public PlayerColor this[int key]
	{
		get
		{
			return playerColors[key];
		}

		set
		{
			playerColors[key] = value;
		}
	}

	public int Length
	{
		get
		{
			return playerColors.Length;
		}
	}

}
