using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Steamworks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;

/// <summary>
/// The engine host's part, for Program and the tests: the project's settings, made once as EngineLoop.Reset keeps them
/// (the scenes in the build, the layer collision matrix, the scene log line), then at each start the devices, the assets
/// and the first scene, and frames at 60 a second. Devices are kept from one start to the next, so their names stay.
/// </summary>
public static class Launcher
{
	public const float FrameTime = 1f / 60f;

	static readonly Dictionary<string, InputDevice> devices = new Dictionary<string, InputDevice>();
	static readonly Stopwatch wallClock = new Stopwatch();
	static double lastFrameEnd;
	static bool wallClockFrame;

	// The scene Start loads: "MainMenu", as the game starts, or a development scene (DevScenes) named by --scene, as the
	// editor plays the scene it has open.
	public static string FirstScene = "MainMenu";

	// Frames run since Start.
	public static int Frame { get; private set; }

	static Launcher()
	{
		RegisterScenes();
		SetLayerMatrix();
		SceneManager.sceneLoaded += (scene, mode) => EngineLoop.Log("Scene: " + scene.name + " (" + scene.buildIndex + ")");
	}

	// Keyboard, Mouse and the named gamepads ("Gamepad", "Gamepad1", ...) with nothing pressed, the assets, then
	// "MainMenu".
	public static void Start(params string[] gamepads)
	{
		Frame = 0;
		List<string> wanted = new List<string> { "Keyboard", "Mouse" };
		wanted.AddRange(gamepads);
		foreach (KeyValuePair<string, InputDevice> pair in devices)
		{
			if (!wanted.Contains(pair.Key))
			{
				InputSystem.RemoveDevice(pair.Value);
			}
		}
		foreach (string name in wanted)
		{
			if (devices.TryGetValue(name, out InputDevice device))
			{
				InputSystem.AddDevice(device);
				Release(device);
			}
			else
			{
				devices[name] = name == "Keyboard" ? InputSystem.AddDevice<Keyboard>() : name == "Mouse" ? InputSystem.AddDevice<Mouse>() : (InputDevice)InputSystem.AddDevice<Gamepad>(name);
			}
		}
		GameAssets.Build();
		SceneManager.LoadScene(FirstScene);
	}

	// Sets a device's control ("Gamepad buttonSouth", "Keyboard enter", "Gamepad leftStick/x"); it applies at the next frame.
	public static void Set(string device, string control, float value)
	{
		InputSystem.SetControlValue(InputSystem.GetDevice(device)[control], value);
	}

	// Runs frames until count have run or the game quits. While Steam is on, frames keep to the wall clock (60 a second,
	// each passing the time that really went by), as the online game times its peers by that clock; else as fast as they can.
	public static void RunFrames(int count)
	{
		for (int i = 0; i < count && !EngineLoop.QuitRequested; i++)
		{
			wallClockFrame &= SteamClient.IsValid;
			EngineLoop.RunFrame(SteamClient.IsValid ? WaitForFrame() : FrameTime);
			Frame++;
		}
	}

	// Sleeps until a frame time has gone by since the last wall-clock frame; the seconds since then.
	static float WaitForFrame()
	{
		if (!wallClockFrame)
		{
			wallClock.Restart();
			lastFrameEnd = -FrameTime;
			wallClockFrame = true;
		}
		double wait = lastFrameEnd + FrameTime - wallClock.Elapsed.TotalSeconds;
		if (wait > 0)
		{
			Thread.Sleep(TimeSpan.FromSeconds(wait));
		}
		double now = wallClock.Elapsed.TotalSeconds;
		float passed = (float)(now - lastFrameEnd);
		lastFrameEnd = now;
		return passed;
	}

	// One line per player of PlayerHandler's list.
	public static void LogPlayers()
	{
		foreach (Player p in PlayerHandler.Get().PlayerList())
		{
			EngineLoop.Log(string.Format(CultureInfo.InvariantCulture, "Player {0} team {1} alive {2} won {3} position ({4:0.###}, {5:0.###})", p.Id, p.Team, p.IsAlive ? "true" : "false", p.GamesWon, (float)p.Position.x, (float)p.Position.y));
		}
	}

	static void RegisterScenes()
	{
		SceneManager.RegisterScene("MainMenu", 0, MainMenuScene.Build);
		SceneManager.RegisterScene("Replay", 1, ReplayScene.Build);
		SceneManager.RegisterScene("ChSelect_online", 2, OnlineSelectScene.Build);
		SceneManager.RegisterScene("Tutorial", 3, TutorialScene.Build);
		SceneManager.RegisterScene("winnerTriangle", 4, WinnerTriangleScene.Build);
		SceneManager.RegisterScene("CharacterSelect", 5, CharacterSelectScene.Build);
		for (int level = 0; level < LevelScene.LevelCount; level++)
		{
			int l = level;
			SceneManager.RegisterScene("Level" + (l + 1), (int)SceneIndex.Game + l, () => LevelScene.Build(l));
		}
		DevScenes.Register();
	}

	// Which layers pass through each other: effects touch nothing, smoke and water pass through walls and themselves
	// (water only kills what falls in), ropes are handled apart from the layer pairs.
	static void SetLayerMatrix()
	{
		int effect = LayerMask.NameToLayer("effect");
		int smoke = LayerMask.NameToLayer("Smoke");
		int water = LayerMask.NameToLayer("Water");
		int wall = LayerMask.NameToLayer("wall");
		int rope = LayerMask.NameToLayer("Rope");
		for (int i = 0; i < 32; i++)
		{
			Physics2D.IgnoreLayerCollision(effect, i, true);
			Physics2D.IgnoreLayerCollision(rope, i, true);
		}
		Physics2D.IgnoreLayerCollision(smoke, smoke, true);
		Physics2D.IgnoreLayerCollision(smoke, wall, true);
		Physics2D.IgnoreLayerCollision(water, water, true);
		Physics2D.IgnoreLayerCollision(water, wall, true);
	}

	static void Release(InputDevice device)
	{
		foreach (InputControl control in device.allControls)
		{
			if (control is AxisControl && !control.synthetic)
			{
				InputSystem.SetControlValue(control, 0);
			}
		}
	}
}
