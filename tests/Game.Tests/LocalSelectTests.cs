using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class LocalSelectTests
{
	static NamedSprite Entry(Sprite icon)
	{
		return GameAssets.AbilityIconsDemo.sprites.Find(s => s.sprite == icon);
	}

	[Fact]
	public void TwoPlayersJoinPickReadyAndTheMatchStartsWithTheirChoices()
	{
		TestGame.Start("Gamepad");
		Launcher.RunFrames(5);
		TestGame.Press("Keyboard", "enter");
		Launcher.RunFrames(70);
		Assert.Equal("CharacterSelect", SceneManager.GetActiveScene().name);

		TestGame.Press("Keyboard", "space");
		TestGame.Press("Gamepad", "buttonSouth");
		// Keyboard: team one left, first ability one to the right in the grid, colour two to the right, ready.
		TestGame.Press("Keyboard", "leftArrow", "downArrow", "enter", "rightArrow", "enter", "downArrow", "downArrow", "downArrow", "rightArrow", "rightArrow", "downArrow", "enter");
		// Gamepad: first ability one row down in the grid, Start to ready, Start to start.
		TestGame.Press("Gamepad", "dpad/down", "buttonSouth", "dpad/down", "buttonSouth", "start");
		Assert.True(CharacterSelectHandler.startButtonAvailable);
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
		TestGame.Press("Gamepad", "start");
		Launcher.RunFrames(2);

		Assert.Equal("Level1", SceneManager.GetActiveScene().name);
		Assert.Contains("Scene: winnerTriangle (4)", TestGame.Log);
		List<Player> players = PlayerHandler.Get().PlayerList();
		Assert.Equal(2, players.Count);

		Player keyboard = players[0];
		Assert.Equal(1, keyboard.Id);
		Assert.True(keyboard.UsesKeyboardAndMouse);
		Assert.Equal(3, keyboard.Team);
		Assert.Same(GameAssets.PlayerColors[2].playerMaterial, keyboard.Color);
		Assert.Equal(new[] { "Grenade", "Bow", "Grenade" }, keyboard.AbilityIcons.ConvertAll(i => Entry(i).name));

		Player pad = players[1];
		Assert.Equal(2, pad.Id);
		Assert.False(pad.UsesKeyboardAndMouse);
		Assert.Same(InputSystem.GetDevice("Gamepad"), pad.inputDevice);
		Assert.Equal(1, pad.Team);
		Assert.Same(GameAssets.PlayerColors[1].playerMaterial, pad.Color);
		Assert.Equal(new[] { "Rock", "Bow", "Grenade" }, pad.AbilityIcons.ConvertAll(i => Entry(i).name));
		Assert.Equal(pad.AbilityIcons.ConvertAll(i => Entry(i).associatedGameObject), pad.Abilities);
	}

	// The mouse player: Play, a box, the team's left arrow, the first ability slot and a cell of the grid (a locked one is
	// refused; the grid slides in and out in a second), ready and start; in the match it runs into the water, and on the
	// results screen NextLevel is refused while its ability list is open and loads the next level once it is closed; there
	// the gamepad player opens the exit menu and the mouse leaves.
	[Fact]
	public void TheMousePlayerGoesThroughTheMenuSelectAMatchAndTheResultsAndLeaves()
	{
		TestGame.Start("Gamepad");
		Launcher.RunFrames(60);
		TestGame.Click(GameObject.Find("play").transform);
		Launcher.RunFrames(70);
		Assert.Equal("CharacterSelect", SceneManager.GetActiveScene().name);

		CharacterSelectHandler handler = Object.FindObjectOfType<CharacterSelectHandler>();
		CharacterSelectBox box = handler.characterSelectBoxes[0];
		TestGame.Click(box.joinColor);
		Assert.Equal(CharSelectMenu.select, box.menuState);
		Assert.True(box.UseskeyboardMouse);
		TestGame.Click(handler.characterSelectBoxes[1].joinColor);
		Assert.Equal(CharSelectMenu.join, handler.characterSelectBoxes[1].menuState);
		TestGame.Press("Gamepad", "buttonSouth", "start");

		TestGame.Click(box.selectables[1]);
		TestGame.Click(box.arrowL);
		TestGame.Click(box.selectables[2]);
		Assert.Equal(CharSelectMenu.abilityGrid, box.menuState);
		Launcher.RunFrames(60);
		AbilityGridEntry[] cells = box.abilityGrid.GetComponentsInChildren<AbilityGridEntry>();
		TestGame.Click(cells[GameAssets.AbilityIconsDemo.sprites.Count - 1]);
		Assert.Equal(CharSelectMenu.abilityGrid, box.menuState);
		TestGame.Click(cells[2]);
		Assert.Equal(CharSelectMenu.select, box.menuState);
		Launcher.RunFrames(60);
		TestGame.Click(box.selectables[6]);
		Assert.Equal(CharSelectMenu.ready, box.menuState);
		TestGame.Click(handler.startButton);
		Launcher.RunFrames(2);

		Assert.Equal("Level1", SceneManager.GetActiveScene().name);
		Player mouse = PlayerHandler.Get().PlayerList()[0];
		Assert.True(mouse.UsesKeyboardAndMouse);
		Assert.Equal(3, mouse.Team);
		Assert.Equal("Grenade", Entry(mouse.AbilityIcons[0]).name);

		MatchSetup.RunUntilReady(PlayerHandler.Get().PlayerList());
		Launcher.Set("Keyboard", "a", 1);
		MatchSetup.RunUntil(() => mouse.Position.x < -11, 120);
		TestGame.Hold("Keyboard", "space", 10);
		Launcher.Set("Keyboard", "a", 0);
		CharacterStatsList stats = WinnerTriangleCanvas.instance.charStatsList;
		Assert.True(MatchSetup.RunUntil(() => stats.isActiveAndEnabled, 400));
		Launcher.RunFrames(150);
		RectTransform arrow = System.Array.Find(stats.abilitySelectUi.circles[0].loser.GetComponentsInChildren<RectTransform>(), t => t.name == "Arrow");
		TestGame.Click(arrow);
		Assert.True(mouse.HasAbilitySelectOpenend);
		TestGame.Click(stats.nextLevelRef.transform);
		Launcher.RunFrames(2);
		Assert.Equal("Level1", SceneManager.GetActiveScene().name);
		TestGame.Click(arrow);
		Assert.True(MatchSetup.RunUntil(() => !mouse.HasAbilitySelectOpenend, 60));
		TestGame.Click(stats.nextLevelRef.transform);
		Assert.True(MatchSetup.RunUntil(() => SceneManager.GetActiveScene().name != "Level1", 120));

		Launcher.RunFrames(60);
		TestGame.Press("Gamepad", "start");
		TestGame.Click(GameObject.Find("LeaveGame").transform);
		Launcher.RunFrames(2);
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}
}
