/*
 * Drives the main menu with keyboard presses and checks settings end to end. One test opens the
 * options menu, steps every row once to the left, and checks the saved Settings, the screen, vsync
 * and the music volume. It then restarts with only the saved PlayerPrefs kept and finds the same
 * values shown. Another test picks French in the language menu and checks the labels at once and
 * after a restart. A third starts in Japanese and checks texts on the character select screen. The
 * restarts rely on TestGame.Restart carrying over playerprefs.txt and nothing else.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

public class SettingsTests
{
	/// <summary>
	/// These are the options rows' object names in menu order from top to bottom, so the loop walks
	/// down through them and Shown finds each by name.
	/// </summary>
	static readonly string[] rows = { "number of abilities", "screen shake", "vsync", "music volume", "sound volume", "rumble", "window mode", "resolution", "hide" };

	static MainMenu Menu(string name)
	{
		return GameObject.Find(name).GetComponent<MainMenu>();
	}

	static void Press(string control, int times)
	{
		for (int i = 0; i < times; i++)
		{
			TestGame.Press("Keyboard", control);
		}
	}

	/// <summary>
	/// The fields are in the same order as the expected tuple, so one Assert.Equal compares them
	/// all.
	/// </summary>
	static (int, bool, bool, int, int, int, int, int, int, int) Values(Settings s)
	{
		return (s.NumberOfAbilities, s.AllowScreenShake, s.Vsync, s.MusicVolume, s.SfxVolume, s.Rumble, s.FullScreen, s.ResolutionWidth, s.ResolutionHeight, s.Hide);
	}

	// What an options row shows: its active choice, or the resolution's width and height.
	static string Shown(string row)
	{
		GameObject go = GameObject.Find(row);
		ResolutionSelector resolution = go.GetComponent<ResolutionSelector>();
		if (resolution != null)
		{
			return resolution.widthTextMesh.text + "x" + resolution.HeightTextMesh.text;
		}
		// A SettingSelector shows its choice by activating one of its Images, and that image's
		// text is the shown value.
		return Array.Find(go.GetComponent<SettingSelector>().Images, i => i.activeSelf).GetComponent<TextMeshProUGUI>().text;
	}

	static List<string> Labels(string menu)
	{
		return Menu(menu).ConfiguredMenuItems.ConvertAll(item => item.GetComponentInChildren<TextMeshProUGUI>().text);
	}

	[Fact]
	public void EveryOptionsRowStepsItsSettingSavesItAndIsReadBackAfterARestart()
	{
		TestGame.Start();
		Launcher.RunFrames(5);
		// Three downs reach the fourth menu item, options.
		Press("downArrow", 3);
		Press("enter", 1);
		AudioSource sample = Array.Find(GameAssets.Sounds, s => s.name == "arrowShoot").source;
		// Each row one step to the left, then down to the next.
		for (int row = 0; row < rows.Length; row++)
		{
			Press("leftArrow", 1);
			if (rows[row] == "sound volume")
			{
				Assert.True(sample.isPlaying);
				// One step left leaves the sound volume at 9, and the sample plays at 0.9 so the
				// new level can be heard.
				Assert.Equal(0.9f, sample.volume, 3);
			}
			Press("downArrow", 1);
		}

		// These are the values after one left step on each row, in Values' order; for example,
		// music volume 6 gives the menu song 0.6 times the multiplier.
		var changed = (2, false, true, 6, 9, 0, 0, 1600, 900, 2);
		Assert.Equal(changed, Values(Settings.Get()));
		Assert.Equal((1600, 900, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
		Assert.Equal(1, QualitySettings.vSyncCount);
		AudioSource music = Array.Find(AudioManager.Get().GetComponents<AudioSource>(), s => s.clip == GameAssets.MenuSong.intro);
		Assert.Equal(0.6f * AudioManager.Get().musicVolumeMultiplier, music.volume, 3);

		// Everything checked after this point comes back from the saved PlayerPrefs alone.
		TestGame.Restart();
		Launcher.RunFrames(5);
		Assert.Equal(changed, Values(Settings.Get()));
		Assert.Equal((1600, 900, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
		Press("downArrow", 3);
		Press("enter", 1);
		Assert.True(Menu("OptionsMenu").IsEnabled);
		Assert.Equal(new[] { "2", "off", "on", "6", "9", "off", "windowed", "1600x900", "names and avatars" }, Array.ConvertAll(rows, Shown));
	}

	[Fact]
	public void ALanguageChosenInTheLanguageMenuShowsAtOnceAndAfterARestart()
	{
		TestGame.Start();
		Launcher.RunFrames(5);
		// Four downs reach the fifth item, the language menu.
		Press("downArrow", 4);
		Press("enter", 1);
		Assert.True(Menu("LanguageMenu").IsEnabled);
		Assert.False(Menu("MainMenu").IsEnabled);

		// Down to Français; the texts change in the frame Enter takes it.
		Press("downArrow", 3);
		// Enter is held without release, so the checks run in the very frame it is taken.
		Launcher.Set("Keyboard", "enter", 1);
		Launcher.RunFrames(1);
		string[] french = { "jouer", "en ligne", "tutoriel", "options", "langue", "inviter des amis", "quitter" };
		Assert.Equal(french, Labels("MainMenu"));
		Assert.Equal("nombre de capacités", GameObject.Find("number of abilities").GetComponentInChildren<TextMeshProUGUI>().text);
		Assert.True(Menu("MainMenu").IsEnabled);
		Assert.False(Menu("LanguageMenu").IsEnabled);
		// The language is stored as its enum value; the -1 default would show the key was never
		// written.
		Assert.Equal((int)Language.FR, PlayerPrefs.GetInt("Language", -1));

		TestGame.Restart();
		Launcher.RunFrames(5);
		Assert.Equal(Language.FR, Settings.Get().Language);
		Assert.Equal(french, Labels("MainMenu"));
		// A missing text would be logged with this phrase.
		Assert.DoesNotContain(TestGame.Log, l => l.Contains("no translation found"));
	}

	[Fact]
	public void InAnotherLanguageTheSelectScreenFindsEachTextItShowsInTheTable()
	{
		TestGame.Reset();
		// The language is stored before Launcher.Start, so the game starts in Japanese.
		PlayerPrefs.SetInt("Language", (int)Language.JP);
		Launcher.Start("Gamepad");
		Launcher.RunFrames(5);
		Press("enter", 1);
		Launcher.RunFrames(70);
		// The keyboard joins, picks in the first ability slot's grid, goes up to "rebind keys" and starts rebinding.
		foreach (string control in new[] { "space", "downArrow", "enter", "rightArrow", "enter", "upArrow", "upArrow", "enter" })
		{
			Press(control, 1);
		}
		CharacterSelectBox[] boxes = UnityEngine.Object.FindObjectOfType<CharacterSelectHandler>().characterSelectBoxes;
		Assert.Equal("ジャンプ", boxes[0].GetComponentInChildren<KeyBindButton>().RebindKeyText.text);
		// Box 1 has no player, so it still shows its join prompt.
		Assert.Equal("参加", boxes[1].joinColor.GetComponentInChildren<TextMeshProUGUI>().text);
		Assert.DoesNotContain(TestGame.Log, l => l.Contains("no translation found"));
	}
}
