using System;
using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LevelTests
{
	static readonly string[] abilities = { "Bow", "Grenade", "Rock" };

	static SlimeController SlimeOf(Player player)
	{
		return Array.Find(UnityEngine.Object.FindObjectsOfType<SlimeController>(), s => s.GetPlayerId() == player.Id);
	}

	// The match is started as the select screen starts it (in Level1), then the level is loaded as the next one would be.
	static List<Player> StartIn(string level, params (string device, int team, string[] abilities)[] players)
	{
		List<Player> list = MatchSetup.Start(players);
		SceneManager.LoadScene(level);
		MatchSetup.RunUntilReady(list);
		return list;
	}

	// The lowest and highest y and the largest distance from its first position that the player reaches in the frames.
	static (Fix low, Fix high, Fix farthest) Track(Player player, int frames)
	{
		Vec2 start = player.Position;
		(Fix low, Fix high, Fix farthest) track = (start.y, start.y, Fix.Zero);
		for (int i = 0; i < frames; i++)
		{
			Launcher.RunFrames(1);
			track = (Fix.Min(track.low, player.Position.y), Fix.Max(track.high, player.Position.y), Fix.Max(track.farthest, Vec2.Magnitude(player.Position - start)));
		}
		return track;
	}

	[Fact]
	public void APickupFromTheSpawnerGivesItsAbilityToThePlayerWhoTouchesItAndItIsCast()
	{
		List<Player> players = MatchSetup.Start(("Gamepad", 0, abilities), ("Keyboard", 1, abilities));
		MatchSetup.RunUntilReady(players);
		Player keyboard = players[1];
		SlimeController slime = SlimeOf(keyboard);

		// Level1's spawner spawns a pickup 40 s into the round; it floats down over the big platform (it can be taken a
		// second after it appeared).
		DynamicAbilityPickup pickup = null;
		Assert.True(MatchSetup.RunUntil(() => (pickup = UnityEngine.Object.FindObjectOfType<DynamicAbilityPickup>()) != null, 41 * 60));
		Assert.True(MatchSetup.RunUntil(() => pickup.GetComponent<FixTransform>().position.y < 2, 600));
		NamedSpriteList icons = SteamManager.instance.abilityIcons;
		int id = icons.IndexOf(pickup.GetComponent<SpriteRenderer>().sprite);
		Assert.True(id >= 2);
		NamedSprite entry = icons.sprites[id];

		// The keyboard player walks into it: its ability takes the third slot, not yet cast.
		string key = pickup.GetComponent<FixTransform>().position.x < keyboard.Position.x ? "a" : "d";
		Launcher.Set("Keyboard", key, 1);
		Assert.True(MatchSetup.RunUntil(() => pickup == null, 200));
		Launcher.Set("Keyboard", key, 0);
		Assert.Equal(entry.name + "(Clone)", slime.abilities[2].name);
		Assert.Same(entry.associatedGameObject, keyboard.CurrentAbilities[2]);
		Assert.False(slime.abilities[2].gameObject.activeSelf);

		// E casts the third slot: the player becomes the new ability.
		Launcher.RunFrames(10);
		Launcher.Set("Keyboard", "e", 1);
		Assert.True(MatchSetup.RunUntil(() => slime.abilities[2].gameObject.activeSelf, 10));
		Launcher.Set("Keyboard", "e", 0);
		Assert.True(keyboard.IsAlive);
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}

	[Fact]
	public void ThePlatformsOfTheLevelsCarryThePlayersStandingOnThem()
	{
		// Level2: the top platform goes from side to side at once; the side ones stay put for 30 s, then go round a loop.
		List<Player> players = StartIn("Level2", ("Gamepad", 0, abilities), ("Keyboard", 1, abilities), ("Gamepad1", 2, abilities));
		Assert.Equal(LevelType.normal, Constants.leveltype);
		Assert.True(Track(players[2], 240).farthest > 4);
		Vec2 side = players[1].Position;
		MatchSetup.RunUntil(() => Updater.SimTimeSinceLevelLoaded > 29, 30 * 60);
		Assert.Equal(side, players[1].Position);
		(Fix low, Fix high, Fix farthest) loop = Track(players[1], 8 * 60);
		Assert.True(loop.farthest > 3 && loop.high > side.y + 2);
		Assert.True(players.TrueForAll(p => p.IsAlive));

		// Level3, a space level without water: the middle platform grows and shrinks in height under its players, the side
		// ones go round a circle, and a player who jumps off falls past the water line down to the bottom of the level.
		players = StartIn("Level3", ("Gamepad", 0, abilities), ("Keyboard", 1, abilities), ("Gamepad1", 2, abilities), ("Gamepad2", 3, abilities));
		Assert.Equal(LevelType.space, Constants.leveltype);
		Assert.Null(UnityEngine.Object.FindObjectOfType<KillZone>());
		(Fix low, Fix high, Fix farthest) breathing = Track(players[0], 4 * 60);
		Assert.True(breathing.high - breathing.low > 1);
		Assert.True(Track(players[2], 8 * 60).farthest > 2);
		Launcher.Set("Gamepad2", "leftStick/x", 1);
		Launcher.RunFrames(20);
		TestGame.Hold("Gamepad2", "buttonSouth", 10);
		Launcher.Set("Gamepad2", "leftStick/x", 0);
		Assert.True(MatchSetup.RunUntil(() => players[3].Position.y < Constants.WATER_HEIGHT - 2, 300));
		Assert.True(players[3].IsAlive);
		Assert.True(MatchSetup.RunUntil(() => !players[3].IsAlive, 300));
		Assert.True(players[3].Position.y < SceneBounds.Camera_YMin + 2);

		// A normal level after the space one has its water at a normal level's height.
		SceneManager.LoadScene("Level1");
		Launcher.RunFrames(1);
		Assert.Equal(LevelType.normal, Constants.leveltype);
		Assert.Equal((float)SceneBounds.WaterHeight, UnityEngine.Object.FindObjectOfType<KillZone>().WaterHeight);
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}
}
