using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Runs the tutorial scene next to DummyGameHandler. The first player is the one playing; the
/// tutorial is cleared once every other player is dead.
/// </summary>
public class TutorialGameHandler : MonoBehaviour
{
	public static bool isInTutorial;

	/// <summary>
	/// Set by the menu when the tutorial was started from a gamepad, so the player is moved off
	/// keyboard and mouse once the scene runs.
	/// </summary>
	public static bool SwapToGamePadNextUpdate;

	public float clearTimeForAchievement = 9f;

	private float timeSinceStart;

	private bool isCleared;

	private void Update()
	{
		List<Player> players = PlayerHandler.Get().PlayerList();
		if (SwapToGamePadNextUpdate)
		{
			SwapToGamePadNextUpdate = false;
			players[0].UsesKeyboardAndMouse = false;
			players[0].inputDevice = Gamepad.current;
			FindObjectOfType<InputUpdater>().Init(players[0].Id);
		}
		if (isCleared)
		{
			return;
		}
		timeSinceStart += Time.deltaTime;
		for (int i = 1; i < players.Count; i++)
		{
			if (players[i].IsAlive)
			{
				return;
			}
		}
		isCleared = players[0].IsAlive;
		if (isCleared && timeSinceStart < clearTimeForAchievement)
		{
			AchievementHandler.TryAwardAchievement(AchievementHandler.AchievementEnum.ClearTheTutorialInLessThan9Seconds);
		}
	}

	/// <summary>
	/// Leaving the tutorial also drops its players, so the select screen does not take the
	/// dummies for the previous match's choices.
	/// </summary>
	private void OnDestroy()
	{
		isInTutorial = false;
		PlayerHandler.Get().PlayerList().Clear();
	}
}
