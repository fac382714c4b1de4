using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Starts the game through the launcher from a clean state (engine, the game's statics, a fresh data folder) and presses
/// controls the way a player does. The log collects every line the game and the launcher print.
/// </summary>
public static class TestGame
{
	public static readonly List<string> Log = new List<string>();
	static string dataFolder;

	public static void Start(params string[] gamepads)
	{
		Reset();
		Launcher.Start(gamepads);
	}

	// The clean state Start begins from, for a test that sets up more (e.g. saved PlayerPrefs) before Launcher.Start.
	public static void Reset()
	{
		EngineLoop.Reset();
		// Steam as a new process finds it: no client, nothing on its events (an earlier start's SteamManager subscribed).
		if (Steamworks.SteamClient.IsValid)
		{
			Steamworks.SteamClient.Shutdown();
		}
		foreach (Type type in new[] { typeof(Steamworks.SteamMatchmaking), typeof(Steamworks.SteamFriends) })
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
			{
				if (typeof(Delegate).IsAssignableFrom(field.FieldType))
				{
					field.SetValue(null, null);
				}
			}
		}
		Updater.PreLevelLoad();
		Updater.ReInit();
		// The random state a new process starts with (a match seeds it only online).
		Updater.InitSeed(0);
		PlayerHandler.Get().SetPlayerList(new List<Player>());
		// Left as the results screen sets them, until a level's session handler starts.
		GameTime.PlayerTimeScale = BoplFixedMath.Fix.One;
		GameSessionHandler.GameIsPaused = false;
		GameLobby.isOnlineGame = false;
		GameLobby.isPlayingAReplay = false;
		GameLobby.nrOfAbilities = -1;
		Host.disconnectedPlayerId = -1;
		SteamManager.currentlyLookingForPlayers = false;
		SetStatic(typeof(SteamManager), "currentlyInMatchmaking", false);
		SetStatic(typeof(CharacterSelectHandler_online), "awaitingReadyResponse", false);
		TutorialGameHandler.isInTutorial = false;
		TutorialGameHandler.SwapToGamePadNextUpdate = false;
		SteamFrame.IsInitialized = false;
		SetStatic(typeof(SettingsInitializer), "hasBeenInitialized", false);
		SetStatic(typeof(Host), "isLoaded", false);
		POCHandler.levelToLoad = 1;
		Launcher.FirstScene = "MainMenu";
		Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
		SetStatic(typeof(AchievementHandler), "isInitialized", false);
		SetStatic(typeof(AchievementHandler), "isAchieved", new bool[Enum.GetValues(typeof(AchievementHandler.AchievementEnum)).Length]);
		if (dataFolder != null)
		{
			Directory.Delete(dataFolder, true);
		}
		dataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataFolder);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataFolder);
		Log.Clear();
		EngineLoop.Log = line => Log.Add(line);
	}

	// A restart as a player makes one: the PlayerPrefs the last run saved, everything else as Start leaves it.
	public static void Restart()
	{
		string prefs = File.ReadAllText(Path.Combine(dataFolder, "playerprefs.txt"));
		Reset();
		File.WriteAllText(Path.Combine(dataFolder, "playerprefs.txt"), prefs);
		Launcher.Start();
	}

	// Presses each control in turn: holds it down for two frames, then lets go for two.
	public static void Press(string device, params string[] controls)
	{
		foreach (string control in controls)
		{
			Hold(device, control, 2);
			Launcher.RunFrames(1);
		}
	}

	// Points the mouse at a canvas node's centre (a canvas's origin is the screen's centre, one unit a pixel) and clicks it.
	public static void Click(Component node)
	{
		Vector3 centre = node.transform.position;
		Launcher.Set("Mouse", "position/x", Screen.width / 2f + centre.x);
		Launcher.Set("Mouse", "position/y", Screen.height / 2f + centre.y);
		Press("Mouse", "leftButton");
	}

	// Holds the control down for the given frames, then lets go for one.
	public static void Hold(string device, string control, int frames)
	{
		Launcher.Set(device, control, 1);
		Launcher.RunFrames(frames);
		Launcher.Set(device, control, 0);
		Launcher.RunFrames(1);
	}

	static void SetStatic(Type type, string field, object value)
	{
		type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
	}
}
