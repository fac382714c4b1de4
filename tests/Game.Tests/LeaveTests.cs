/*
 * Drives the exit menu in a running two-player match with simulated presses. The keyboard player
 * opens it with Escape, switches the choice and confirms, which lands in the main menu with no
 * slimes left. The gamepad player opens it with Start, and the east button closes it again: input
 * comes back and the match stays in Level1. The gamepad player then reopens it, moves right and
 * confirms to leave.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Xunit;

public class LeaveTests
{
	static readonly string[] abilities = { "Dash", "Bow", "Grenade" };

	[Fact]
	public void EscapeThenLeaveInTheExitMenuReturnsToTheMainMenu()
	{
		List<Player> players = MatchSetup.Start(("Gamepad", 0, abilities), ("Keyboard", 1, abilities));
		MatchSetup.RunUntil(() => MatchSetup.Spawned(players), 200);
		ExitGameMenu menu = UnityEngine.Object.FindObjectOfType<ExitGameMenu>();

		TestGame.Press("Keyboard", "escape");
		Assert.True(menu.canvas.activeSelf);
		// While the menu is open, the player who opened it has all inputs ignored.
		Assert.True(players[1].ignoreAllInputs);
		// A flips the choice from "cancel" to "leave"; Enter takes it.
		TestGame.Press("Keyboard", "a");
		TestGame.Press("Keyboard", "enter");

		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.Contains("Scene: MainMenu (0)", TestGame.Log);
		Launcher.RunFrames(10);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<MainMenu>());
		Assert.Null(UnityEngine.Object.FindObjectOfType<SlimeController>());
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}

	[Fact]
	public void AGamepadPlayerCanCancelThenLeave()
	{
		List<Player> players = MatchSetup.Start(("Gamepad", 0, abilities), ("Keyboard", 1, abilities));
		MatchSetup.RunUntil(() => MatchSetup.Spawned(players), 200);
		ExitGameMenu menu = UnityEngine.Object.FindObjectOfType<ExitGameMenu>();

		TestGame.Press("Gamepad", "start");
		Assert.True(menu.canvas.activeSelf);
		TestGame.Press("Gamepad", "buttonEast");
		Assert.False(menu.canvas.activeSelf);
		Assert.False(players[0].ignoreAllInputs);
		Assert.Equal("Level1", SceneManager.GetActiveScene().name);

		TestGame.Press("Gamepad", "start");
		// Right on the pad moves the choice to "leave", as A does on the keyboard.
		TestGame.Press("Gamepad", "dpad/right");
		TestGame.Press("Gamepad", "buttonSouth");
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}
}
