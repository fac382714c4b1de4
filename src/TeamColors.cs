/*
 * Asset holding an array of team colors; its indexer and Length read and write that array
 * directly.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TeamColors", menuName = "Dynaslimes/TeamColors", order = 1)]
public class TeamColors : ScriptableObject
{
	public TeamColor[] teamColors;

	public TeamColor this[int key]
	{
		get
		{
			return teamColors[key];
		}
		set
		{
			teamColors[key] = value;
		}
	}

	public int Length => teamColors.Length;
}
