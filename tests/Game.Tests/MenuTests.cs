/*
 * Tests that drive the main menu through the launcher by pressing keyboard and gamepad controls,
 * then check scenes, menu state, settings and the log. Each test starts a game, runs frames so the
 * menu settles, presses controls, and asserts what changed. The boot test writes preferences
 * before the launcher starts and checks that the menu came up with them and without Steam. The
 * last test captures standard error around a run with Steam on.
 */
using System.IO;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests
{
	static MainMenu Menu(string name)
	{
		return GameObject.Find(name).GetComponent<MainMenu>();
	}

	[Fact]
	public void BootStartsTheServicesOffline()
	{
		TestGame.Reset();
		// The preferences are written before Launcher.Start so that the boot reads them: French
		// text and two abilities.
		PlayerPrefs.SetInt("NumberOfAbilities", 2);
		PlayerPrefs.SetInt("Language", (int)Language.FR);
		Launcher.Start();
		Launcher.RunFrames(5);

		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.Equal(2, Settings.Get().NumberOfAbilities);
		Assert.Equal("jouer", GameObject.Find("play").GetComponentInChildren<TextMeshProUGUI>().text);
		// SfxVolume is never set here, so the -1 default would mean it is missing; 10 shows the
		// boot saved a value of its own.
		Assert.Equal(10, PlayerPrefs.GetInt("SfxVolume", -1));
		Assert.Same(GameAssets.LocalizationTable, LocalizedText.localizationTable);
		Assert.NotNull(AudioManager.Get());
		Assert.Contains(AudioManager.Get().GetComponents<AudioSource>(), s => s.isPlaying && s.clip == GameAssets.MenuSong.intro);
		Assert.NotNull(SteamManager.instance);
		// Steam does not start in this test, so the boot logs the error and the menu shows its
		// disconnect text.
		Assert.False(SteamClient.IsValid);
		Assert.Contains(TestGame.Log, l => l.StartsWith("Error: could not log onto steam"));
		Assert.Equal("ERROR: could not connect to Steam", GameObject.Find("DisconnectText").GetComponent<TextMeshProUGUI>().text);
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
		Assert.Equal("1.0.0", Constants.version);
		Assert.True(Menu("MainMenu").IsEnabled);
		Assert.False(Menu("OptionsMenu").IsEnabled);
	}

	[Fact]
	public void MovingPicksTheItemAndPlayOpensCharacterSelect()
	{
		TestGame.Start();
		Launcher.RunFrames(5);
		PlayButton[] buttons = Menu("MainMenu").GetComponentsInChildren<PlayButton>();

		// Each press moves input focus one item, so exactly one button is active at a time.
		TestGame.Press("Keyboard", "downArrow");
		Assert.True(buttons[1].InputActive);
		TestGame.Press("Keyboard", "upArrow");
		Assert.True(buttons[0].InputActive);
		Assert.False(buttons[1].InputActive);

		TestGame.Press("Keyboard", "enter");
		// The menu turns off as soon as enter is pressed, but the scene only changes after frames
		// have run.
		Assert.False(Menu("MainMenu").IsEnabled);
		Launcher.RunFrames(70);
		Assert.Equal("CharacterSelect", SceneManager.GetActiveScene().name);
		Assert.Contains("Scene: CharacterSelect (5)", TestGame.Log);
	}

	[Fact]
	public void OnlineNeedsSteamAndTutorialOpensTheTutorial()
	{
		TestGame.Start("Gamepad");
		Launcher.RunFrames(5);

		// The first item down is Online; without Steam taking it changes nothing, and the next
		// item down is the tutorial.
		TestGame.Press("Gamepad", "dpad/down");
		TestGame.Press("Gamepad", "buttonSouth");
		Launcher.RunFrames(70);
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

		TestGame.Press("Gamepad", "dpad/down");
		TestGame.Press("Gamepad", "buttonSouth");
		Launcher.RunFrames(70);
		Assert.Equal("Tutorial", SceneManager.GetActiveScene().name);
		// Taken with the gamepad: the tutorial moves player 1 from keyboard and mouse to that gamepad.
		Player player = PlayerHandler.Get().PlayerList()[0];
		Assert.False(player.UsesKeyboardAndMouse);
		Assert.Same(InputSystem.GetDevice("Gamepad"), player.inputDevice);
		// The gamepad is also handed to the PlayerInput component, not only stored on the player.
		Assert.Contains(player.inputDevice, Object.FindObjectOfType<PlayerInput>().devices);
	}

	[Fact]
	public void OptionsOpenAndGoBackAndExitQuits()
	{
		TestGame.Start();
		Launcher.RunFrames(5);
		for (int i = 0; i < 3; i++)
		{
			// Three presses of S move to the options item; the menu takes S as well as the arrow
			// keys.
			TestGame.Press("Keyboard", "s");
		}
		TestGame.Press("Keyboard", "enter");
		Assert.True(Menu("OptionsMenu").IsEnabled);
		Assert.False(Menu("MainMenu").IsEnabled);

		// On the first option, rightArrow sets the number of abilities to 1 and saves it to the
		// preferences at once.
		TestGame.Press("Keyboard", "rightArrow");
		Assert.Equal(1, Settings.Get().NumberOfAbilities);
		Assert.Equal(1, PlayerPrefs.GetInt("NumberOfAbilities", -1));

		Launcher.RunFrames(70);
		TestGame.Press("Keyboard", "escape");
		Assert.True(Menu("MainMenu").IsEnabled);
		Assert.False(Menu("OptionsMenu").IsEnabled);

		TestGame.Press("Keyboard", "upArrow");
		TestGame.Press("Keyboard", "enter");
		// Exit only sets the quit flag, so the test process keeps running.
		Assert.True(EngineLoop.QuitRequested);
	}

	// The Discord button opens the link; with Steam on, the Invite friends item asks for the friends overlay.
	[Fact]
	public void TheDiscordButtonOpensItsLinkAndInviteFriendsOpensTheOverlay()
	{
		// The overlay request is written to standard error, so it is captured, and the finally
		// block restores it even if an assertion fails.
		StringWriter standardError = new StringWriter();
		TextWriter console = System.Console.Error;
		System.Console.SetError(standardError);
		try
		{
			OnlineTests.SteamOn(OnlineTests.FreePort(), OnlineTests.AliceId, "Alice", () =>
			{
				GameObject.Find("Discord").GetComponent<Button>().onClick.Invoke();
				Assert.Contains("OpenURL: https://discord.gg/exampleinvite", TestGame.Log);
				for (int i = 0; i < 5; i++)
				{
					// Five presses down reach the Invite friends item.
					TestGame.Press("Keyboard", "downArrow");
				}
				// Checking before enter shows that only taking the item asks for the overlay.
				Assert.DoesNotContain("overlay asked", standardError.ToString());
				TestGame.Press("Keyboard", "enter");
				Assert.Contains("Steam stand-in: overlay asked to open friends", standardError.ToString());
				Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
			});
		}
		finally
		{
			System.Console.SetError(console);
		}
	}
}
