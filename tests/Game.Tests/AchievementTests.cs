using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Steamworks;
using Xunit;

/// <summary>
/// Achievements through the Steam stand-in (its hub on a free port, its data in a folder of the test's own): awarded by the
/// match's hooks only with the full game, which the test's own call sets, and not during a replay; kept per user and read
/// back at the next start.
/// </summary>
public class AchievementTests : IDisposable
{
	const AchievementHandler.AchievementEnum BlinkGuns = AchievementHandler.AchievementEnum.PlayAGameWhereEveryoneOnlyPickedBlinkGuns;
	static readonly string[] blinkGuns = { "Blink gun", "Blink gun", "Blink gun" };

	readonly string data = Path.Combine(Path.GetTempPath(), "achievement-tests-" + Guid.NewGuid().ToString("N"));

	public AchievementTests()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		Environment.SetEnvironmentVariable("STEAM_STANDIN_PORT", port.ToString());
		Environment.SetEnvironmentVariable("STEAM_STANDIN_DATA", data);
	}

	public void Dispose()
	{
		SteamClient.Shutdown();
		Environment.SetEnvironmentVariable("STEAM_STANDIN_PORT", null);
		Environment.SetEnvironmentVariable("STEAM_STANDIN_DATA", null);
		Environment.SetEnvironmentVariable("STEAM_STANDIN_USER_ID", null);
		if (Directory.Exists(data))
		{
			Directory.Delete(data, true);
		}
	}

	// A start of the game as the given user, then a local match of two teams where everyone picked only blink guns: the
	// match's start (GameSessionHandler) calls OnStartedAGame. The test's own calls go between the start and the match.
	static void Play(ulong user, uint appId, bool replay)
	{
		Environment.SetEnvironmentVariable("STEAM_STANDIN_USER_ID", user.ToString());
		MatchSetup.Start(("Keyboard", 0, blinkGuns), ("Gamepad", 1, blinkGuns));
		Assert.True(SteamClient.IsValid);
		SteamClient.SetAppIdForTest(appId);
		GameLobby.isPlayingAReplay = replay;
		Launcher.RunFrames(10);
	}

	static bool Kept()
	{
		foreach (Steamworks.Data.Achievement achievement in SteamUserStats.Achievements)
		{
			if (achievement.Identifier == BlinkGuns.ToString())
			{
				return achievement.State;
			}
		}
		return false;
	}

	[Fact]
	public void AnAchievementIsAwardedOnlyWithTheFullGameKeptPerUserAndReadBackAtTheNextStart()
	{
		const ulong alice = 76561198000000101;
		const ulong bob = 76561198000000102;

		Play(alice, 0, false);
		Assert.False(AchievementHandler.IsAchieved(BlinkGuns));
		Assert.False(Kept());

		Play(alice, AbilityTests.FullGame, true);
		Assert.False(AchievementHandler.IsAchieved(BlinkGuns));
		Assert.False(Kept());

		Play(alice, AbilityTests.FullGame, false);
		Assert.True(AchievementHandler.IsAchieved(BlinkGuns));
		Assert.True(Kept());

		// The next start reads it back (InitializeAchievements, in SteamManager.Awake), for that user only.
		Play(alice, 0, false);
		Assert.True(AchievementHandler.IsAchieved(BlinkGuns));
		Play(bob, 0, false);
		Assert.False(AchievementHandler.IsAchieved(BlinkGuns));
		Assert.False(Kept());
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}
}
