using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class RebindTests
{
	[Fact]
	public void KeysReboundInCharacterSelectDriveThePlayerInTheMatch()
	{
		TestGame.Start("Gamepad");
		Launcher.RunFrames(5);
		TestGame.Press("Keyboard", "enter");
		Launcher.RunFrames(70);
		// The keyboard joins, goes up to "rebind keys" and starts rebinding.
		TestGame.Press("Keyboard", "space", "upArrow", "enter");
		KeyBindButton keyBind = Object.FindObjectOfType<CharacterSelectHandler>().characterSelectBoxes[0].GetComponentInChildren<KeyBindButton>();
		Assert.True(keyBind.RebindKeysCover.activeSelf);
		Assert.Equal("jump", keyBind.RebindKeyText.text);

		// J for jump; J again is already bound: refused with the error sound, the prompt stays on the next key.
		TestGame.Press("Keyboard", "j", "j");
		Assert.True(System.Array.Find(GameAssets.Sounds, s => s.name == "smallError").source.isPlaying);
		Assert.Equal("ability 1", keyBind.RebindKeyText.text);
		Assert.Equal("J", keyBind.bindingListChoices[0].text);
		// Then the abilities (1, 3, 2) and up, left, down, right.
		TestGame.Press("Keyboard", "k", "l", "i", "t", "f", "g", "h");
		Assert.False(keyBind.RebindKeysCover.activeSelf);
		// A second rebinding, cancelled by Escape after one key, leaves the keys bound before it.
		TestGame.Press("Keyboard", "enter", "x", "escape");
		Assert.False(keyBind.RebindKeysCover.activeSelf);

		// Up to ready, the gamepad joins and readies, Enter starts.
		TestGame.Press("Keyboard", "upArrow", "enter");
		TestGame.Press("Gamepad", "buttonSouth", "start");
		TestGame.Press("Keyboard", "enter");
		Assert.Equal("Level1", SceneManager.GetActiveScene().name);
		List<Player> players = PlayerHandler.Get().PlayerList();
		Assert.Equal(new[] { "/Keyboard/j", "/Keyboard/k", "/Keyboard/l", "/Keyboard/i", "/Keyboard/t", "/Keyboard/f", "/Keyboard/g", "/Keyboard/h" }, System.Array.ConvertAll(players[0].CustomKeyBinding, c => c.path));

		MatchSetup.RunUntilReady(players);
		float ground = (float)players[0].Position.y;
		TestGame.Hold("Keyboard", "space", 10);
		Launcher.RunFrames(5);
		Assert.Equal(ground, (float)players[0].Position.y, 3);
		TestGame.Hold("Keyboard", "j", 10);
		Launcher.RunFrames(5);
		Assert.True((float)players[0].Position.y > ground + 1);
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}
}
