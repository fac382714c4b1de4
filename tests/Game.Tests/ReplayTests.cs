using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class ReplayTests
{
	// An online round between this test's game, the lobby owner, and a member in another process, who runs into the
	// water: the owner's round-end replay, played from the command line by the launcher's program without Steam, ends
	// with the same winner and the same players where they were once the results screen is up.
	[Fact]
	public void AnOnlineRoundIsSavedAndPlaysBackFromTheCommandLineToTheSameEnd()
	{
		int port = OnlineTests.FreePort();
		string replay = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".rep");
		string[] recorded = null;
		OnlineTests.SteamOn(port, OnlineTests.AliceId, "Alice", () =>
		{
			List<string> member = new List<string>(OnlineTests.ToOnlineSelect(60));
			member.AddRange(new[] { "150 Gamepad buttonSouth 1", "152 Gamepad buttonSouth 0", "190 Gamepad start 1", "192 Gamepad start 0", "300 Gamepad leftStick/x 1" });
			for (int frame = 360; frame < 500; frame += 20)
			{
				member.AddRange(new[] { frame + " Gamepad buttonSouth 1", frame + 2 + " Gamepad buttonSouth 0" });
			}
			using OnlineTests.OtherGame bob = new OnlineTests.OtherGame(port, OnlineTests.BobId, "Bob", member.ToArray(), 3000, OnlineTests.JoinById);
			// An earlier session ended on Level3; the new game starts on Level1 all the same.
			GameSession.Init();
			GameSession.SetCurrentLevel(2);
			Launcher.RunFrames(5);
			OnlineTests.Press("dpad/down", "buttonSouth");
			OnlineTests.Until(() => OnlineTests.Scene == "ChSelect_online", 120, "the Online item opens ChSelect_online");
			OnlineTests.Press("buttonSouth", "start", "dpad/right");
			OnlineTests.Until(() => CharacterSelectHandler_online.startButtonAvailable, 600, "the member is ready");
			Launcher.RunFrames(2);
			OnlineTests.Press("start");
			OnlineTests.Until(() => OnlineTests.Scene == "Level1", 60, "the owner starts the match");
			OnlineTests.Until(() => TestGame.Log.Any(l => l.StartsWith("saved replay ")), 1200, "the round ends and its replay is saved");
			// The results screen takes the level (and the winner on it) away; then nothing moves.
			OnlineTests.Until(() => GameSessionHandler.GameIsPaused, 600, "the results screen shows");
			OnlineTests.UntilStill(PlayerHandler.Get().PlayerList(), 600);
			Launcher.LogPlayers();
			recorded = TestGame.Log.Where(OnlineTests.PlayerLine).ToArray();
			File.Copy(TestGame.Log.First(l => l.StartsWith("saved replay ")).Substring("saved replay ".Length), replay);
		});
		Assert.Equal(2, recorded.Length);
		Assert.StartsWith("Player 1 team 0 alive true won 1 ", recorded[0]);
		Assert.StartsWith("Player 2 team 1 alive false won 0 ", recorded[1]);

		using OnlineTests.OtherGame player = new OnlineTests.OtherGame(0, 0, null, new string[0], 1500, replay);
		player.WaitForExit(60);
		File.Delete(replay);
		Assert.Contains("Scene: Replay (1)", player.Output);
		Assert.Contains("Scene: Level1 (6)", player.Output);
		Assert.Equal(recorded, player.Output.Where(OnlineTests.PlayerLine).ToArray());
		Assert.DoesNotContain(player.Output, l => l.StartsWith("Exception:"));
	}

	// Frames with every input of every player changing in its own rhythm, and the start request's header.
	static List<InputPacketQuad> Frames(int count)
	{
		List<InputPacketQuad> frames = new List<InputPacketQuad>();
		for (int f = 0; f < count; f++)
		{
			InputPacketQuad quad = new InputPacketQuad { p1 = Input(f, 1), p2 = Input(f, 2), p3 = Input(f, 3), p4 = Input(f, 4) };
			frames.Add(quad);
		}
		return frames;
	}

	static InputPacket Input(int f, int player)
	{
		int k = f + 7 * player;
		return new InputPacket
		{
			seqNumber = (uint)(f + 1),
			joystickAngle = (byte)(k * 37 % 256),
			jump = k % 2 == 0,
			ab1 = k % 3 == 0,
			ab2 = k % 5 == 0,
			ab3 = k % 7 == 0,
			start = k % 11 == 0,
			select = k % 13 == 0,
			w = k % 4 == 1,
			a = k % 6 == 1,
			s = k % 9 == 1,
			d = k % 10 == 1,
		};
	}

	// The inputs a codec keeps; the compressed one leaves out start and select.
	static string Buttons(InputPacketQuad q, bool menuButtons)
	{
		string buttons = "";
		foreach (InputPacket p in new[] { q.p1, q.p2, q.p3, q.p4 })
		{
			buttons += string.Join(",", p.joystickAngle, p.jump, p.ab1, p.ab2, p.ab3, p.w, p.a, p.s, p.d) + (menuButtons ? "," + p.start + "," + p.select : "") + ";";
		}
		return buttons;
	}

	// Both codecs give back every recorded frame of every player and the header, and pad the end with empty frames to
	// whole 32-frame blocks, at and around a block's edge.
	[Theory]
	[InlineData(31)]
	[InlineData(32)]
	[InlineData(33)]
	public void BothCodecsGiveBackEveryFrameAtTheBlockEdges(int count)
	{
		StartRequestPacket start = new StartRequestPacket { seed = 12345, nrOfPlayers = 4, nrOfAbilites = 3, currentLevel = 2, p1_id = 1, p3_id = 1, p2_color = 5, p4_team = 3, p4_ability3 = 9 };
		byte[] header = new byte[105];
		NetworkTools.EncodeStartRequest(ref header, start);
		List<InputPacketQuad> recorded = Frames(count);

		byte[] plain = NetworkTools.SerializeReplay(Frames(count), header);
		byte[] compressed = NetworkTools.SerializeReplay_compressed(Frames(count), header);
		Assert.True(compressed.Length < plain.Length);
		InputPacketQuad[] plainBack = NetworkTools.DeSerializeReplay(plain, out StartRequestPacket plainStart).ToArray();
		InputPacketQuad[] compressedBack = NetworkTools.ReadCompressedReplay(compressed, out StartRequestPacket compressedStart).ToArray();
		foreach (InputPacketQuad[] back in new[] { plainBack, compressedBack })
		{
			Assert.Equal(0, back.Length % 32);
			Assert.InRange(back.Length, count, count + 32);
			for (int f = 0; f < back.Length; f++)
			{
				InputPacketQuad expected = f < count ? recorded[f] : new InputPacketQuad();
				Assert.Equal(Buttons(expected, back == plainBack), Buttons(back[f], back == plainBack));
			}
		}
		foreach (StartRequestPacket back in new[] { plainStart, compressedStart })
		{
			Assert.Equal(start.seed, back.seed);
			Assert.Equal(start.currentLevel, back.currentLevel);
			Assert.Equal(new ulong[] { 1, 0, 1, 0 }, new[] { back.p1_id, back.p2_id, back.p3_id, back.p4_id });
			Assert.Equal(5, back.p2_color);
			Assert.Equal(3, back.p4_team);
			Assert.Equal(9, back.p4_ability3);
		}
	}
}
