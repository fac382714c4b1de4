using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine.SceneManagement;
using Xunit;

public class MatchTests
{
	[Fact]
	public void PlayersMoveJumpAndCastAndTheOneLeftAliveWins()
	{
		List<Player> players = MatchSetup.Start(("Gamepad", 0, new[] { "Dash", "Bow", "Grenade" }), ("Keyboard", 1, new[] { "Dash", "Bow", "Grenade" }));
		Player pad = players[0];
		Player keyboard = players[1];
		Assert.Equal("Level1", SceneManager.GetActiveScene().name);
		MatchSetup.RunUntilReady(players);
		Assert.True(pad.IsAlive && keyboard.IsAlive);
		Assert.True(pad.Position.x < 0 && keyboard.Position.x > 0);

		// The keyboard player walks left (A), jumps (space) and dashes (left mouse button) up towards the mouse.
		Fix x = keyboard.Position.x;
		TestGame.Hold("Keyboard", "a", 20);
		Assert.True(keyboard.Position.x < x - 3);
		Fix y = keyboard.Position.y;
		Fix top = y;
		Launcher.Set("Keyboard", "space", 1);
		for (int i = 0; i < 20; i++)
		{
			Launcher.RunFrames(1);
			top = Fix.Max(top, keyboard.Position.y);
		}
		Launcher.Set("Keyboard", "space", 0);
		Assert.True(top > y + 2);
		MatchSetup.RunUntil(() => keyboard.Position.y < y + (Fix)0.1f, 120);
		MatchSetup.AimMouseAt(keyboard.Position + new Vec2(0, 10));
		Launcher.RunFrames(1);
		TestGame.Hold("Mouse", "leftButton", 2);
		Assert.True(MatchSetup.RunUntil(() => keyboard.Position.y > y + 8, 20));

		// The gamepad player runs off the edge and jumps into the water.
		MatchSetup.JumpIntoTheWater("Gamepad", pad);
		Assert.False(pad.IsAlive);
		Assert.Equal(CauseOfDeath.Accident, pad.CauseOfDeath);
		Assert.True(MatchSetup.RunUntil(GameSessionHandler.HasGameEnded, 20));
		Assert.True(keyboard.IsAlive);
		Assert.Equal(1, keyboard.GamesWon);
		Assert.True(keyboard.IsMostRecentWinner);
		Assert.Equal(0, pad.GamesWon);
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}

	[Fact]
	public void ThreePlayersInTwoTeamsEndWithTheWinningTeam()
	{
		List<Player> players = MatchSetup.Start(("Keyboard", 0, new[] { "Dash", "Bow", "Grenade" }), ("Gamepad", 0, new[] { "Dash", "Bow", "Grenade" }), ("Gamepad1", 1, new[] { "Dash", "Bow", "Grenade" }));
		MatchSetup.RunUntilReady(players);
		Assert.True(players.TrueForAll(p => p.IsAlive));

		// The keyboard player walks up to the other team's player (D) and shoots an arrow at it (right mouse button, the
		// second ability).
		Launcher.Set("Keyboard", "d", 1);
		MatchSetup.RunUntil(() => players[0].Position.x > players[2].Position.x - 4, 200);
		Launcher.Set("Keyboard", "d", 0);
		MatchSetup.AimMouseAt(players[2].Position);
		Launcher.RunFrames(1);
		TestGame.Hold("Mouse", "rightButton", 40);
		Assert.True(MatchSetup.RunUntil(() => !players[2].IsAlive, 120));
		// The kill's hit-stop holds the simulation for a few ticks.
		Assert.True(MatchSetup.RunUntil(GameSessionHandler.HasGameEnded, 20));

		Assert.Equal(1, players[0].Kills);
		Assert.Equal(new[] { 1, 1, 0 }, players.ConvertAll(p => p.GamesWon));
		Assert.True(players[0].IsMostRecentWinner && players[1].IsMostRecentWinner);
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}
}
