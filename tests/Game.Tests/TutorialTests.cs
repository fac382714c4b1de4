using System.Collections.Generic;
using System.Reflection;
using BoplFixedMath;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TutorialTests
{
	// The main menu's third item, Tutorial, taken from the keyboard (a gamepad is plugged in too).
	static List<Player> StartTheTutorial()
	{
		TestGame.Start("Gamepad");
		Launcher.RunFrames(5);
		TestGame.Press("Keyboard", "downArrow");
		TestGame.Press("Keyboard", "downArrow");
		TestGame.Press("Keyboard", "enter");
		Launcher.RunFrames(70);
		Assert.Equal("Tutorial", SceneManager.GetActiveScene().name);
		return PlayerHandler.Get().PlayerList();
	}

	// The keyboard player walks up to the dummy and shoots an arrow at it (right mouse button, the bow). The bow turns to
	// the aim on the ground, so the arrow leaves from its tip along the aim: a little up, through the dummy's top and over
	// the dummy further along.
	static void ShootDummy(Player player, Player dummy)
	{
		Launcher.Set("Keyboard", "d", 1);
		MatchSetup.RunUntil(() => player.Position.x > dummy.Position.x - 3, 200);
		Launcher.Set("Keyboard", "d", 0);
		// The camera follows the players, so the mouse is aimed again at each frame of the draw.
		Launcher.Set("Mouse", "rightButton", 1);
		for (int i = 0; i < 40; i++)
		{
			MatchSetup.AimMouseAt(dummy.Position + new Vec2(0, (Fix)0.5f));
			Launcher.RunFrames(1);
		}
		Launcher.Set("Mouse", "rightButton", 0);
		Assert.True(MatchSetup.RunUntil(() => !dummy.IsAlive, 120));
	}

	[Fact]
	public void TheTutorialIsPlayedToCleared()
	{
		List<Player> players = StartTheTutorial();
		Assert.Equal(3, players.Count);
		Assert.True(TutorialGameHandler.isInTutorial);
		Assert.True(players[0].UsesKeyboardAndMouse);
		MatchSetup.RunUntilReady(players);
		TutorialGameHandler tutorial = Object.FindObjectOfType<TutorialGameHandler>();
		FieldInfo cleared = typeof(TutorialGameHandler).GetField("isCleared", BindingFlags.Instance | BindingFlags.NonPublic);

		ShootDummy(players[0], players[1]);
		// The bow is off its cooldown again two seconds later.
		Launcher.RunFrames(130);
		Assert.False((bool)cleared.GetValue(tutorial));
		ShootDummy(players[0], players[2]);
		Launcher.RunFrames(1);

		Assert.True(players[0].IsAlive);
		Assert.True((bool)cleared.GetValue(tutorial));
		Assert.False(AchievementHandler.IsAchieved(AchievementHandler.AchievementEnum.ClearTheTutorialInLessThan9Seconds));
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}

	[Fact]
	public void LeavingTheTutorialThenALocalMatchGivesThePlayersHurtboxes()
	{
		List<Player> players = StartTheTutorial();
		MatchSetup.RunUntil(() => MatchSetup.Spawned(players), 200);
		// Escape opens the exit menu, A picks "leave", Enter takes it.
		TestGame.Press("Keyboard", "escape");
		TestGame.Press("Keyboard", "a");
		TestGame.Press("Keyboard", "enter");
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.False(TutorialGameHandler.isInTutorial);

		// Play; the keyboard and the gamepad join, the keyboard goes down to ready, the gamepad readies and starts.
		Launcher.RunFrames(10);
		TestGame.Press("Keyboard", "enter");
		Launcher.RunFrames(70);
		TestGame.Press("Keyboard", "space");
		TestGame.Press("Gamepad", "buttonSouth");
		for (int i = 0; i < 5; i++)
		{
			TestGame.Press("Keyboard", "downArrow");
		}
		TestGame.Press("Keyboard", "enter");
		TestGame.Press("Gamepad", "start");
		TestGame.Press("Gamepad", "start");
		Assert.Equal("Level1", SceneManager.GetActiveScene().name);

		// While the players play their spawn animation, their hurtboxes are on, as outside the tutorial.
		MatchSetup.RunUntil(() => Object.FindObjectsOfType<SlimeController>().Length == 2, 200);
		Launcher.RunFrames(2);
		foreach (SlimeController slime in Object.FindObjectsOfType<SlimeController>())
		{
			Assert.False(slime.HasSpawned);
			Assert.True(slime.GetComponent<DPhysicsCircle>().enabled);
		}
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}
}
