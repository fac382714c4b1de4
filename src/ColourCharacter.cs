using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Orders by games won, then kills, both descending.
/// </summary>
public class WinnerDecider : IComparer<Player>
{
	public int Compare(Player x, Player y)
	{
		if (x.GamesWon == y.GamesWon)
		{
			return y.Kills.CompareTo(x.Kills);
		}
		return y.GamesWon.CompareTo(x.GamesWon);
	}
}
public class ColourCharacter : MonoBehaviour
{
	public int placing;

	public GameObject correspondingRipple;

	private void Start()
	{
		List<Player> list = PlayerHandler.Get().PlayerList();
		// Hides this placing and its ripple when there are fewer players than placings.
		if (list.Count <= placing)
		{
			base.transform.parent.gameObject.SetActive(value: false);
			correspondingRipple.gameObject.SetActive(value: false);
			return;
		}
		Image component = GetComponent<Image>();
		list.Sort(new WinnerDecider());
		component.material = list[placing].Color;
	}
}
