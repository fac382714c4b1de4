using System.Reflection;
using BoplFixedMath;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The development scenes, one per tool, named after it. They are not in the game's build list (the editor plays the
/// one it has open), so they have no build index and the game's indices stay as they are; the launcher's --scene
/// argument starts one. The tools that need players run in the POC match, whose POCHandler makes them;
/// ManualPlayerController is the only input they get.
/// </summary>
public static class DevScenes
{
	public static void Register()
	{
		SceneManager.RegisterScene("POC", -1, Match);
		SceneManager.RegisterScene("ManualPlayerController", -1, () =>
		{
			Match();
			// Player 1 moves by the w, a, s and d it is handed (not the stick's xInput): d held runs it right.
			Controller().d = true;
		});
		SceneManager.RegisterScene("AirwaveCaster_DEBUG", -1, AirwaveCaster);
		SceneManager.RegisterScene("PhysicsTester", -1, Tester);
		SceneManager.RegisterScene("LoadLevel", -1, () => new GameObject("LoadLevel").AddComponent<LoadLevel>().sceneIndexToLoad = 0);
		SceneManager.RegisterScene("SessionWinner", -1, Winner);
	}

	// A platform and the POC match, with a player spawn point under the handler for each of up to four players.
	static void Match()
	{
		MatchPrefabs.Object("DetPhysics", null).AddComponent<DetPhysics>().playerGravity = (Fix)1.6f;
		GameObject level = MatchPrefabs.Object("Level", null);
		LevelScene.BuildPlatform(level.transform, 0, -3, 13, 1.5f, 1, 0);
		LevelScene.BuildCamera();
		POCHandler poc = Handler();
		poc.Level = level;
		for (int i = 0; i < 4; i++)
		{
			GameObject spawn = MatchPrefabs.Object("PlayerSpawn", poc.transform);
			spawn.tag = "PlayerSpawn";
			LevelScene.SetPose(spawn.AddComponent<FixTransform>(), new Vec2(-9 + 6 * i, 0), Fix.Zero);
		}
	}

	// The game's services and the POC handler, which makes the players.
	static POCHandler Handler()
	{
		MainMenuScene.Services();
		POCHandler poc = MatchPrefabs.Object("POCHandler", null).AddComponent<POCHandler>();
		for (int i = 0; i < 4; i++)
		{
			poc.colors[i] = GameAssets.PlayerColors[i].playerMaterial;
		}
		poc.playerPrefab = MatchPrefabs.Player.gameObject;
		poc.AbilityReadyIndicators = MatchPrefabs.AbilityReadyIndicators;
		poc.AbilityIcons = GameAssets.AbilityIcons;
		poc.abilityRootObject = MatchPrefabs.Object("Abilities", null);
		poc.RandomAbilityPrefab = Ability("Random");
		return poc;
	}

	// Drives player 1.
	static ManualPlayerController Controller()
	{
		return new GameObject("ManualPlayerController").AddComponent<ManualPlayerController>();
	}

	// The POC match with the caster beside player 1's spawn point; its airwave is the Shockwave ability's gust.
	static void AirwaveCaster()
	{
		Match();
		GameObject go = MatchPrefabs.Object("AirwaveCaster_DEBUG", null);
		LevelScene.SetPose(go.AddComponent<FixTransform>(), new Vec2(-11, 0), Fix.Zero);
		QuickSpell shockwave = Ability("Shockwave").GetComponent<QuickSpell>();
		GameObject gust = (GameObject)typeof(QuickSpell).GetField("spell", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(shockwave);
		go.AddComponent<AirwaveCaster_DEBUG>().airwavePrefab = gust.GetComponent<FixTransform>();
	}

	// Two overlapping rounded boxes; the checks run once (hasRunTest unticked).
	static void Tester()
	{
		PhysicsTester tester = new GameObject("PhysicsTester").AddComponent<PhysicsTester>();
		tester.pos2 = new Vec2(1, (Fix)0.5f);
		tester.extents1 = new Vec2(1, 1);
		tester.extents2 = new Vec2(1, 1);
		tester.radius2 = (Fix)0.5f;
		tester.hasRunTest = false;
	}

	// The winner screen with a place for each of four players coloured by standing (ColourCharacter), the players (the POC
	// handler's, with no spawn points: none is spawned) and player 1 holding Start.
	static void Winner()
	{
		Handler();
		Controller().Start = true;
		SessionWinner winner = new GameObject("SessionWinner").AddComponent<SessionWinner>();
		winner.settings = GameAssets.Settings;
		winner.SecondsBeforeYouCanExit = 2;
		Transform canvas = Ui.Node("Canvas", null, 0, 0, 1920, 1080);
		for (int i = 0; i < 4; i++)
		{
			RectTransform place = Ui.Node("Place" + i, canvas, -450 + 300 * i, 0);
			ColourCharacter character = Ui.Image("Character", place).gameObject.AddComponent<ColourCharacter>();
			character.placing = i;
			character.correspondingRipple = Ui.Image("Ripple" + i, canvas, null, -450 + 300 * i, -100).gameObject;
		}
	}

	static GameObject Ability(string name)
	{
		return GameAssets.AbilityIcons.sprites[GameAssets.AbilityIcons.IndexOf(name)].associatedGameObject;
	}
}
