/*
 * Plays a local round between a gamepad player on team 0 and a keyboard player on team 1, both
 * with the same three abilities, until the gamepad player drowns and the results screen comes up.
 * The two tests then check that screen and its two ways out. A jump from the winner loads the next
 * level with the win carried over. Select returns to character select with the same players and
 * their earlier ability choices.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ResultsTests
{
	/// <summary>
	/// The select test compares these back by name on each player and by icon index in each select
	/// box.
	/// </summary>
	static readonly string[] abilities = { "Dash", "Bow", "Grenade" };

	// A round the keyboard player wins, run on to the results screen.
	static List<Player> PlayToTheResults()
	{
		List<Player> players = MatchSetup.Start(("Gamepad", 0, abilities), ("Keyboard", 1, abilities));
		MatchSetup.RunUntilReady(players);
		MatchSetup.JumpIntoTheWater("Gamepad", players[0]);
		Assert.True(MatchSetup.RunUntil(() => WinnerTriangleCanvas.instance.charStatsList.isActiveAndEnabled, 300));
		return players;
	}

	static string Score(Component panel)
	{
		// The score is the first text under a winner or loser panel.
		return panel.GetComponentInChildren<TextMeshProUGUI>().text;
	}

	[Fact]
	public void TheResultsShowTheWinAndStartLoadsTheNextLevel()
	{
		List<Player> players = PlayToTheResults();
		CharacterStatsList stats = WinnerTriangleCanvas.instance.charStatsList;
		Assert.True(stats.WinnerTriangleRef.gameObject.activeSelf);
		// The winner's material must be the winning player's own Color object, not an equal one.
		Assert.Same(players[1].Color, stats.WinnerRef.material);
		AbilitySelectCircle[] circles = stats.abilitySelectUi.circles;
		Assert.True(circles[1].winner.isActiveAndEnabled);
		// Circles follow player order: circle 1 (keyboard) shows the win, circle 0 the loss, and
		// circle 2 stays off with only two players.
		Assert.Equal("1", Score(circles[1].winner));
		Assert.True(circles[0].loser.isActiveAndEnabled);
		Assert.Equal("0", Score(circles[0].loser));
		Assert.False(circles[2].gameObject.activeSelf);

		// Inputs count once the screen has been up for a while: the winner jumps to go on.
		Launcher.RunFrames(150);
		TestGame.Press("Keyboard", "space");
		int level = GameSession.CurrentLevel();
		Assert.NotEqual(0, level);
		// Level n is loaded as scene Level(n+1) at build index 6 + n; for example, n = 1 gives
		// Level2 at index 7.
		Assert.Equal(6 + level, SceneManager.GetActiveScene().buildIndex);
		Assert.Contains("Scene: Level" + (level + 1) + " (" + (6 + level) + ")", TestGame.Log);

		Assert.True(MatchSetup.RunUntil(() => MatchSetup.Spawned(players), 200));
		Assert.True(players.TrueForAll(p => p.IsAlive));
		// Wins carry into the new level: gamepad 0, keyboard 1.
		Assert.Equal(new[] { 0, 1 }, players.ConvertAll(p => p.GamesWon));
		// The new level puts the results away once its round is under way.
		Assert.True(MatchSetup.RunUntil(() => !stats.isActiveAndEnabled, 200));
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}

	[Fact]
	public void SelectGoesBackToAbilitySelectWithTheEarlierChoices()
	{
		List<Player> players = PlayToTheResults();
		Launcher.RunFrames(150);
		TestGame.Press("Gamepad", "select");
		Assert.True(MatchSetup.RunUntil(() => SceneManager.GetActiveScene().name == "CharacterSelect", 120));
		Launcher.RunFrames(5);

		// Going back keeps the very same player list instance.
		Assert.Same(players, PlayerHandler.Get().PlayerList());
		NamedSpriteList icons = SteamManager.instance.abilityIcons;
		CharacterSelectBox[] boxes = Object.FindObjectOfType<CharacterSelectHandler>().characterSelectBoxes;
		for (int i = 0; i < players.Count; i++)
		{
			Assert.Equal(abilities, players[i].Abilities.ConvertAll(a => a.name));
			Assert.Equal(CharSelectMenu.select, boxes[i].menuState);
			Assert.Equal(icons.IndexOf("Dash"), boxes[i].playerInit.ability0);
			Assert.Equal(icons.IndexOf("Bow"), boxes[i].playerInit.ability1);
			Assert.Equal(icons.IndexOf("Grenade"), boxes[i].playerInit.ability2);
		}
		// Box 1 belongs to players[1], the keyboard player.
		Assert.True(boxes[1].playerInit.usesKeyboardMouse);
		Assert.False(WinnerTriangleCanvas.instance.gameObject.activeSelf);
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}
}
