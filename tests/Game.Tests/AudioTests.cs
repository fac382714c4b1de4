/*
 * Checks the music and named sound effects through the AudioSource components on the audio
 * manager. The menu song plays until the round's "go" sound, and then the first match song's intro
 * and loop take over. Sudden death raises that loop's pitch, and the end of the round brings it
 * back to 1. Leaving brings the menu song back, and an unknown sound name logs a warning.
 */
using System;
using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;
using Xunit;

public class AudioTests
{
	static readonly string[] abilities = { "Dash", "Bow", "Grenade" };

	/// <summary>
	/// True only if a source on the audio manager holds this clip and is playing it. A clip that is
	/// loaded but stopped does not count.
	/// </summary>
	static bool Playing(AudioClip clip)
	{
		return Array.Exists(AudioManager.Get().GetComponents<AudioSource>(), s => s.clip == clip && s.isPlaying);
	}

	static AudioSource Sound(string name)
	{
		return Array.Find(GameAssets.Sounds, s => s.name == name).source;
	}

	[Fact]
	public void TheMenuSongInMenusAMatchSongInAMatchTheSuddenDeathShiftAndTheNamedSounds()
	{
		List<Player> players = MatchSetup.Start(("Gamepad", 0, abilities), ("Gamepad1", 1, abilities));
		Assert.True(Playing(GameAssets.MenuSong.intro));
		Assert.True(MatchSetup.RunUntil(() => Sound("go").isPlaying, 30));
		Assert.True(Playing(GameAssets.Songs[0].intro));
		Assert.True(Playing(GameAssets.Songs[0].songLoop));
		Assert.False(Playing(GameAssets.MenuSong.intro));

		MatchSetup.RunUntilReady(players);
		TestGame.Press("Gamepad", "buttonSouth");
		Assert.True(Sound("slimeJump1").isPlaying);

		// Shortens the time before sudden death so that the run below reaches it within its
		// 300-frame limit.
		UnityEngine.Object.FindObjectOfType<GameSessionHandler>().TimeBeforeSuddenDeath = (Fix)5;
		MatchSetup.RunUntil(() => GameSessionHandler.SuddenDeathInProgress, 300);
		AudioSource song = Array.Find(AudioManager.Get().GetComponents<AudioSource>(), s => s.clip == GameAssets.Songs[0].songLoop);
		// The loop's pitch during sudden death, compared to three decimal places.
		Assert.Equal(1.2f, song.pitch, 3);

		// The round ends: the shift stops.
		MatchSetup.JumpIntoTheWater("Gamepad", players[0]);
		Assert.True(Sound("waterSplash").isPlaying);
		MatchSetup.RunUntil(() => song.pitch < 1.1f, 300);
		Assert.Equal(1f, song.pitch, 3);

		// Back in the menus, the menu song again.
		GameSessionHandler.LeaveGame(false);
		Launcher.RunFrames(5);
		Assert.True(Playing(GameAssets.MenuSong.intro));
		Assert.False(Playing(GameAssets.Songs[0].intro));

		// A name audio.txt lacks: the code's warning, nothing plays.
		Assert.Null(AudioManager.Get().Play("noSuchSound", 0f));
		Assert.Contains("Warning: Could not play non-existent sound noSuchSound", TestGame.Log);
	}
}
