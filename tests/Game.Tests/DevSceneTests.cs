using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The development scenes as the launcher's --scene argument starts them (Launcher.FirstScene).
/// </summary>
public class DevSceneTests
{
	static void StartScene(string scene)
	{
		TestGame.Reset();
		Launcher.FirstScene = scene;
		Launcher.Start();
	}

	[Fact]
	public void ThePocMatchLoadsTheSceneAfterLevelToLoadOnceAtMostOneIsAlive()
	{
		StartScene("POC");
		// No IPn= arguments here: the four-player default, one spawn point each.
		List<Player> players = PlayerHandler.Get().PlayerList();
		Assert.Equal(4, players.Count);
		Assert.True(MatchSetup.RunUntil(() => MatchSetup.Spawned(players), 200));
		Assert.All(players, p => Assert.Equal(3, p.CurrentAbilities.Count));
		// The development scenes are outside the build list: the game still counts three levels after index 5.
		Assert.Equal(6 + LevelScene.LevelCount, SceneManager.sceneCountInBuildSettings);

		players[1].Kill(Constants.ENVIRONMENTAL_PLAYER_ID, Updater.SimulationTicks, CauseOfDeath.Accident);
		players[2].Kill(Constants.ENVIRONMENTAL_PLAYER_ID, Updater.SimulationTicks, CauseOfDeath.Accident);
		Launcher.RunFrames(240);
		Assert.Equal("POC", SceneManager.GetActiveScene().name);

		players[3].Kill(Constants.ENVIRONMENTAL_PLAYER_ID, Updater.SimulationTicks, CauseOfDeath.Accident);
		Launcher.RunFrames(150);
		Assert.Equal("POC", SceneManager.GetActiveScene().name);
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
		// Build index levelToLoad + 1 of the game's list, then the next one.
		Assert.True(MatchSetup.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 2, 60));
		Assert.Contains("Scene: ChSelect_online (2)", TestGame.Log);
		Assert.Equal(2, POCHandler.levelToLoad);
		// The online select screen takes this machine's player (PLAYERID=, 1 by default) into its box, on keyboard and mouse.
		Launcher.RunFrames(2);
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
		Assert.True(CharacterSelectBox.keyboardMouseIsOccupied);
	}

	[Fact]
	public void TheManualPlayerControllerRunsPlayer1Right()
	{
		StartScene("ManualPlayerController");
		Player player = PlayerHandler.Get().GetPlayer(1);
		Assert.True(MatchSetup.RunUntil(() => player.Position.x > 5, 300));
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}

	[Fact]
	public void StartOnTheWinnerScreenAfterItsDelayClearsThePlayersAndLoadsTheSelectScene()
	{
		StartScene("SessionWinner");
		Assert.Equal(4, PlayerHandler.Get().PlayerList().Count);
		// Player 1 holds Start from the first frame; the screen waits its two seconds.
		Launcher.RunFrames(100);
		Assert.Equal("SessionWinner", SceneManager.GetActiveScene().name);

		Assert.True(MatchSetup.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 5, 60));
		Assert.Contains("Scene: CharacterSelect (5)", TestGame.Log);
		Assert.Empty(PlayerHandler.Get().PlayerList());
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}
}
