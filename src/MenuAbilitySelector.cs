/*
 * Sets up a one-player scene on Awake. It replaces the PlayerHandler list with a new player, gives
 * it the first three abilities and icons from the MidGameAbilitySelect's icon set, and points that
 * selector at player 1. Up to one InputUpdater per player is initialised with that player's id.
 */
using Steamworks;
using System.Collections.Generic;
using UnityEngine;


public class MenuAbilitySelector : MonoBehaviour
{

	MidGameAbilitySelect mgas;
	int playerId;
	


	private void Awake()
	{
		mgas = GetComponent<MidGameAbilitySelect>();
		List<Player> list = new List<Player>();
		list.Add(new Player(1, 1));
		PlayerHandler.Get().SetPlayerList(list);

		List<GameObject> ab = new List<GameObject>();
		ab.Add(mgas.AbilityIcons.sprites[0].associatedGameObject);
		ab.Add(mgas.AbilityIcons.sprites[1].associatedGameObject);
		ab.Add(mgas.AbilityIcons.sprites[2].associatedGameObject);
		list[0].Abilities = ab;
		List<Sprite> si = new List<Sprite>();
		si.Add(mgas.AbilityIcons.sprites[0].sprite);
		si.Add(mgas.AbilityIcons.sprites[1].sprite);
		si.Add(mgas.AbilityIcons.sprites[2].sprite);
		list[0].AbilityIcons = si;
		mgas.SetPlayer(1);
		playerId = 1;

		InputUpdater[] temp = FindObjectsOfType<InputUpdater>();
		for(int i = 0; i< temp.Length && i < list.Count; i++)
		{
			temp[i].Init(list[i].Id);
		}
	}
	void SetReady()
	{

	}
	private void Update()
	{
		Player p = PlayerHandler.Get().GetPlayer(playerId);
		// Start or jump on the player's input calls SetReady.
		if(p.StartButton_isDown() || p.JumpButton_isDown())
		{
			SetReady();
		}
	}
}
