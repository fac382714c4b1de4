using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The players' circles on the results screen, one per player in list order: a round winner gets
/// the score-only panel and the others the ability list they can edit in place.
/// </summary>
public class HandleAbilitySelectUI : MonoBehaviour
{
	public AbilitySelectCircle[] circles;

	private bool[] hasBeenInitialized;

	private void OnEnable()
	{
		if (hasBeenInitialized == null)
		{
			hasBeenInitialized = new bool[circles.Length];
		}
		List<Player> players = PlayerHandler.Get().PlayerList();
		for (int i = 0; i < circles.Length; i++)
		{
			if (i < players.Count)
			{
				bool isWinner = players[i].IsMostRecentWinner;
				circles[i].gameObject.SetActive(true);
				// The ability list takes its rest layout in Init, so that runs only once.
				if (!hasBeenInitialized[i])
				{
					circles[i].Init(players[i].Id, isWinner);
					hasBeenInitialized[i] = true;
				}
				circles[i].SetPlayer(players[i].Id, isWinner);
			}
			else if (hasBeenInitialized[i])
			{
				circles[i].Disable();
			}
			else
			{
				circles[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Wiggles the circles of the players whose open ability list keeps blockedPlayerId from
	/// going on.
	/// </summary>
	public void NotifySomeoneIsBlockedByOpenAbilityList(int blockedPlayerId)
	{
		for (int i = 0; i < circles.Length; i++)
		{
			if (!circles[i].gameObject.activeInHierarchy || circles[i].IsDisabled())
			{
				continue;
			}
			Player player = PlayerHandler.Get().GetPlayer(circles[i].GetPlayerId());
			if (player.HasAbilitySelectOpenend && player.Id != blockedPlayerId)
			{
				circles[i].Wiggle();
			}
		}
	}
}
