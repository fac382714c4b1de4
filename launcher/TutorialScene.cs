using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;

/// <summary>
/// Builds "Tutorial", the practice level: the first level's world, the player (player 1, on the left) and the dummies
/// as players already in the scene, each with its abilities and ability-ready indicators, the handlers that run them,
/// one input handler for the local player, a label of the player's state and the in-match exit menu.
/// </summary>
public static class TutorialScene
{
	// Each player's x, y; player i + 1 stands at entry i.
	static readonly float[] spawns = { -7f, 2f, 1f, 2f, 7f, 2f };

	static readonly string[] abilities = { "Dash", "Bow", "Grenade" };

	public static void Build()
	{
		// First, so its Awake has made the players and set the indicators' icons before the players' own Awake.
		GameObject handlers = MatchPrefabs.Object("DummyGameHandler", null);
		DummyGameHandler dummies = handlers.AddComponent<DummyGameHandler>();
		dummies.levelType = LevelType.normal;
		handlers.AddComponent<TutorialGameHandler>();

		GameObject[] world = LevelScene.BuildWorld(0);
		GameObject players = MatchPrefabs.Object("Players", null);
		dummies.playerObjects = new SlimeController[spawns.Length / 2];
		for (int i = 0; i < dummies.playerObjects.Length; i++)
		{
			dummies.playerObjects[i] = BuildPlayer(i + 1, new Vec2((Fix)spawns[2 * i], (Fix)spawns[2 * i + 1]), players.transform);
		}
		Object.Instantiate(MatchPrefabs.InputUpdater);
		// A label of the first player's state (the players are in the scene when it looks for one).
		RectTransform state = Ui.Node("PlayerState", Ui.Node("Canvas", null, 0, 0, 1920, 1080), 0, 480, 300, 60);
		state.gameObject.AddComponent<UnityEngine.UI.Text>();
		state.gameObject.AddComponent<PlayerStateMeter>();
		LevelScene.BuildExitGameMenu();
		LevelScene.NumberUpdatables(world[0], world[1], world[2], players);
	}

	// A player in the scene: the player prefab with its id, colour, abilities (inactive until cast) and hidden
	// indicators that follow it.
	static SlimeController BuildPlayer(int id, Vec2 position, Transform parent)
	{
		SlimeController slime = Object.Instantiate(MatchPrefabs.Player, parent);
		LevelScene.SetPose(slime.GetComponent<FixTransform>(), position, Fix.Zero);
		slime.playerNumber = id;
		slime.GetComponentInChildren<SpriteRenderer>().material = GameAssets.PlayerColors[id - 1].playerMaterial;
		slime.abilities = new List<AbilityMonoBehaviour>();
		slime.AbilityReadyIndicators = new AbilityReadyIndicator[abilities.Length];
		for (int a = 0; a < abilities.Length; a++)
		{
			NamedSprite entry = GameAssets.AbilityIconsDemo.sprites.Find(s => s.name == abilities[a]);
			GameObject ability = Object.Instantiate(entry.associatedGameObject, parent);
			ability.name = entry.name;
			ability.SetActive(false);
			slime.abilities.Add(ability.GetComponent<AbilityMonoBehaviour>());

			GameObject indicator = Object.Instantiate(MatchPrefabs.AbilityReadyIndicators[a], parent);
			indicator.GetComponent<FollowTransform>().Leader = slime.transform;
			indicator.SetActive(false);
			slime.AbilityReadyIndicators[a] = indicator.GetComponent<AbilityReadyIndicator>();
		}
		return slime;
	}
}
