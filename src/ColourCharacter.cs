/*
 * Colours one podium figure with the material of the player at its placing. Players are ranked by
 * games won and then by kills, both in descending order.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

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
		List<Player> players = PlayerHandler.Get().PlayerList();
		// When there are fewer players than this placing, the figure's parent and its ripple are
		// hidden.
		if (players.Count <= placing)
		{
			base.transform.parent.gameObject.SetActive(value: false);
			correspondingRipple.gameObject.SetActive(value: false);
			return;
		}
		Image image = GetComponent<Image>();
		players.Sort(new WinnerDecider());
		image.material = players[placing].Color;
	}
}
