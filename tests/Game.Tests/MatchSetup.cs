using System;
using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the game through the launcher, then a local match with the given players the way the select screen's start does
/// (CharacterSelectHandler.TryStartGame), and helps a test play it with device presses.
/// </summary>
public static class MatchSetup
{
	// One player: the device it plays with ("Keyboard" means keyboard and mouse), its team and its abilities by name.
	public static List<Player> Start(params (string device, int team, string[] abilities)[] players)
	{
		List<string> gamepads = new List<string>();
		foreach (var p in players)
		{
			if (p.device != "Keyboard")
			{
				gamepads.Add(p.device);
			}
		}
		TestGame.Start(gamepads.ToArray());
		Launcher.RunFrames(2);

		NamedSpriteList icons = SteamManager.instance.abilityIcons;
		List<Player> list = PlayerHandler.Get().PlayerList();
		list.Clear();
		for (int i = 0; i < players.Length; i++)
		{
			Player player = new Player(i + 1, players[i].team);
			player.Color = GameAssets.PlayerColors[i].playerMaterial;
			player.UsesKeyboardAndMouse = players[i].device == "Keyboard";
			player.inputDevice = player.UsesKeyboardAndMouse ? null : (Gamepad)InputSystem.GetDevice(players[i].device);
			player.Abilities = new List<GameObject>(3);
			player.AbilityIcons = new List<Sprite>(3);
			foreach (string name in players[i].abilities)
			{
				NamedSprite entry = icons.sprites[icons.IndexOf(name)];
				player.Abilities.Add(entry.associatedGameObject);
				player.AbilityIcons.Add(entry.sprite);
			}
			list.Add(player);
		}
		GameSession.Init();
		SceneManager.LoadScene("Level1");
		if (!WinnerTriangleCanvas.HasBeenSpawned)
		{
			SceneManager.LoadScene("winnerTriangle", LoadSceneMode.Additive);
		}
		return list;
	}

	// Runs frames until the condition holds (true) or max frames have run (false).
	public static bool RunUntil(Func<bool> condition, int max)
	{
		for (int i = 0; i < max; i++)
		{
			if (condition())
			{
				return true;
			}
			Launcher.RunFrames(1);
		}
		return condition();
	}

	// Points the mouse at a spot in the level.
	public static void AimMouseAt(Vec2 world)
	{
		Vector3 screen = Camera.main.WorldToScreenPoint((Vector3)world);
		Launcher.Set("Mouse", "position/x", screen.x);
		Launcher.Set("Mouse", "position/y", screen.y);
	}

	public static bool Spawned(List<Player> players)
	{
		SlimeController[] slimes = UnityEngine.Object.FindObjectsOfType<SlimeController>();
		return slimes.Length == players.Count && Array.TrueForAll(slimes, s => s.HasSpawned);
	}

	// Spawned, landed, and every ability off its first cooldown.
	public static void RunUntilReady(List<Player> players)
	{
		RunUntil(() => Spawned(players), 200);
		Launcher.RunFrames(240);
	}

	// A gamepad player runs left off the platform and jumps out over the water.
	public static void JumpIntoTheWater(string gamepad, Player player)
	{
		Launcher.Set(gamepad, "leftStick/x", -1);
		RunUntil(() => player.Position.x < -11, 120);
		TestGame.Hold(gamepad, "buttonSouth", 10);
		RunUntil(() => !player.IsAlive, 200);
		Launcher.Set(gamepad, "leftStick/x", 0);
	}
}
