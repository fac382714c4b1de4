using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Online play. The end-to-end tests join this test's game and a second game side, the launcher's program run as another
/// process from an input file, through the Steam stand-in's hub on a free port; frames then run at the wall clock, so
/// those runs are kept short. The rules the flow rests on are also tried offline, with the lobby's members as the
/// connections the lobby would hold.
/// </summary>
public class OnlineTests
{
	internal const ulong AliceId = 76561198000000001, BobId = 76561198000000002, CarolId = 76561198000000003;

	// The launcher's program as another game side: Steam on the given hub port as the given user (port 0: no Steam), an
	// input file, its frames and the game's arguments; its output lines as they come.
	internal sealed class OtherGame : IDisposable
	{
		readonly Process process;
		readonly List<string> output = new List<string>();
		readonly string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

		public OtherGame(int port, ulong id, string name, string[] input, int frames, params string[] args)
		{
			Directory.CreateDirectory(folder);
			string inputFile = Path.Combine(folder, "input.txt");
			File.WriteAllLines(inputFile, input);
			ProcessStartInfo start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Launcher.dll"), inputFile, "--frames", frames.ToString() }.Concat(args))
			{
				start.ArgumentList.Add(arg);
			}
			start.Environment["GAME_DATA_PATH"] = folder;
			if (port != 0)
			{
				start.Environment["STEAM_STANDIN_PORT"] = port.ToString();
				start.Environment["STEAM_STANDIN_USER_ID"] = id.ToString();
				start.Environment["STEAM_STANDIN_USER_NAME"] = name;
			}
			process = new Process { StartInfo = start };
			process.OutputDataReceived += (sender, e) => Add(e.Data);
			process.ErrorDataReceived += (sender, e) => Add(e.Data);
			process.Start();
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
		}

		public bool HasExited => process.HasExited;

		public string[] Output
		{
			get
			{
				lock (output)
				{
					return output.ToArray();
				}
			}
		}

		public bool Logged(string line)
		{
			return Output.Contains(line);
		}

		// Waits (up to 30 s) until the process has written the line, as the first process to start Steam, which runs the
		// hub, must have done before this test's game starts Steam.
		public void WaitFor(string line)
		{
			Stopwatch wait = Stopwatch.StartNew();
			while (!Logged(line) && wait.Elapsed.TotalSeconds < 30)
			{
				System.Threading.Thread.Sleep(20);
			}
			Assert.True(Logged(line), line);
		}

		void Add(string line)
		{
			if (line != null)
			{
				lock (output)
				{
					output.Add(line);
				}
			}
		}

		// Waits (up to the given seconds) for the process to end, then for the last of its output.
		public void WaitForExit(int seconds)
		{
			if (process.WaitForExit(seconds * 1000))
			{
				process.WaitForExit();
			}
		}

		// Ends the process at once, as a crash would.
		public void Kill()
		{
			if (!process.HasExited)
			{
				process.Kill();
			}
			process.WaitForExit();
		}

		public void Dispose()
		{
			Kill();
			process.Dispose();
			Directory.Delete(folder, true);
		}
	}

	// A free port for a hub.
	internal static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	// This test's game started with Steam on (this user, the hub on the port), in a lobby of its own, for the length of
	// the test.
	internal static void SteamOn(int port, ulong id, string name, Action test)
	{
		Environment.SetEnvironmentVariable("STEAM_STANDIN_PORT", port.ToString());
		Environment.SetEnvironmentVariable("STEAM_STANDIN_USER_ID", id.ToString());
		Environment.SetEnvironmentVariable("STEAM_STANDIN_USER_NAME", name);
		try
		{
			TestGame.Start("Gamepad");
			Until(() => TestGame.Log.Contains("entered a lobby"), 60, "the own lobby is made");
			test();
		}
		finally
		{
			Environment.SetEnvironmentVariable("STEAM_STANDIN_PORT", null);
			Environment.SetEnvironmentVariable("STEAM_STANDIN_USER_ID", null);
			Environment.SetEnvironmentVariable("STEAM_STANDIN_USER_NAME", null);
			TestGame.Reset();
		}
	}

	internal static void Press(params string[] controls)
	{
		foreach (string control in controls)
		{
			TestGame.Press("Gamepad", control);
		}
	}

	internal static void Until(Func<bool> condition, int frames, string what)
	{
		Assert.True(MatchSetup.RunUntil(condition, frames), what);
	}

	internal static string Scene => SceneManager.GetActiveScene().name;

	static CharacterSelectBox LocalBox => UnityEngine.Object.FindObjectOfType<CharacterSelectHandler_online>().characterSelectBox;

	static string DisconnectText => GameObject.Find("DisconnectText").GetComponent<TextMeshProUGUI>().text;

	// Main menu, down to Online, take it.
	internal static string[] ToOnlineSelect(int frame)
	{
		return new[] { frame + " Gamepad dpad/down 1", frame + 2 + " Gamepad dpad/down 0", frame + 10 + " Gamepad buttonSouth 1", frame + 12 + " Gamepad buttonSouth 0" };
	}

	// A player's line at exit (Launcher.LogPlayers).
	internal static bool PlayerLine(string line)
	{
		return line.StartsWith("Player ") && char.IsDigit(line[7]);
	}

	// Runs until no player has moved for half a second.
	internal static void UntilStill(List<Player> players, int frames)
	{
		string last = null;
		int still = 0;
		Until(() =>
		{
			string now = string.Join(" ", players.Select(p => p.Position.ToString()));
			still = now == last ? still + 1 : 0;
			last = now;
			return still >= 30;
		}, frames, "the players come to rest");
	}

	[Fact]
	public void TwoProcessesMeetByMatchmakingAndPlayALockstepMatchToTheSameResult()
	{
		int port = FreePort();
		// The owner, in the other process (which runs the hub): ready in ChSelect_online, then looking for players, then
		// holding left (so in the match it runs to the platform's left side and stays there).
		List<string> owner = new List<string>(ToOnlineSelect(30));
		owner.AddRange(new[] { "110 Gamepad buttonSouth 1", "112 Gamepad buttonSouth 0", "150 Gamepad start 1", "152 Gamepad start 0",
			"180 Gamepad buttonSouth 1", "182 Gamepad buttonSouth 0", "240 Gamepad leftStick/x -1" });
		using OtherGame alice = new OtherGame(port, AliceId, "Alice", owner.ToArray(), 960);
		alice.WaitFor("entered a lobby");
		SteamOn(port, BobId, "Bob", () =>
		{
			Press("dpad/down", "buttonSouth");
			Until(() => Scene == "ChSelect_online", 120, "the Online item opens ChSelect_online");
			// Join the box and ready: alone in its own lobby, this side is the owner and ready at once.
			Press("buttonSouth", "start");
			Assert.Equal(CharSelectMenu.trueReady, LocalBox.menuState);
			Until(() => alice.Logged("setting own lobby public"), 600, "the owner's search found no lobby and made its own public");
			// Find players: the search finds the owner's public lobby and joins it.
			Press("buttonSouth");
			SteamManager steam = SteamManager.instance;
			Until(() => steam.currentLobby.Owner.Id == AliceId && steam.connectedPlayers.Count == 1 && steam.connectedPlayers[0].Connected, 300, "joined the owner's lobby");
			SteamConnection aliceConnection = steam.connectedPlayers[0];
			Until(() => LocalBox.menuState == CharSelectMenu.select && aliceConnection.lobby_isReady, 120, "the owner's lobby init sends the box back to select");
			Assert.Equal(1, LocalBox.playerInit.team);
			Assert.False(CharacterSelectHandler_online.startButtonAvailable);

			// Ready: the owner accepts (the colour the owner holds was skipped), and the start becomes available.
			Press("start");
			Until(() => LocalBox.menuState == CharSelectMenu.trueReady, 60, "the owner accepts the ready");
			Assert.Contains("received a readyup accept packet", TestGame.Log);
			Assert.NotEqual(aliceConnection.lobby_color, LocalBox.playerInit.color);
			Until(() => CharacterSelectHandler_online.startButtonAvailable, 30, "start is available with both ready on two teams");
			// A request for the colour the owner holds (one that crossed the owner's own ready) is rejected: back to select.
			steam.SendLobbyReadyRequest(new LobbyReadyPacket { color = (byte)aliceConnection.lobby_color, team = 1, ability1 = 2, steamId = BobId });
			Until(() => TestGame.Log.Contains("received ready up reject!"), 60, "the owner rejects a taken colour");
			Assert.Equal(CharSelectMenu.select, LocalBox.menuState);
			Until(() => !CharacterSelectHandler_online.startButtonAvailable, 5, "no start while this side is not ready");

			// Ready again, once this side's state (not ready, sent every 0.1 s) has reached the owner, or the owner takes this
			// side's own colour for taken; then start: a suggestion the owner takes; both load Level1.
			Launcher.RunFrames(30);
			Press("start");
			Until(() => CharacterSelectHandler_online.startButtonAvailable, 60, "ready again");
			Launcher.RunFrames(2);
			Press("start");
			Until(() => Scene == "Level1", 120, "the owner starts the match");
			Assert.True(alice.Logged("starting game!"));

			// The match: this side's player runs right and jumps into the water; the owner's wins.
			List<Player> players = PlayerHandler.Get().PlayerList();
			Player bob = players.Find(p => p.IsLocalPlayer);
			Player alicePlayer = players.Find(p => !p.IsLocalPlayer);
			Assert.Equal(2, bob.Id);
			Until(() => MatchSetup.Spawned(players), 300, "both spawn");
			Launcher.Set("Gamepad", "leftStick/x", 1);
			Until(() => bob.Position.x > 11, 200, "runs right");
			TestGame.Hold("Gamepad", "buttonSouth", 10);
			Until(() => !bob.IsAlive, 300, "falls into the water");
			Launcher.Set("Gamepad", "leftStick/x", 0);
			Assert.True(alicePlayer.IsAlive);
			// The round is won; before the results screen shows, nothing moves.
			UntilStill(players, 60);
			Assert.False(GameSessionHandler.GameIsPaused);
			Launcher.LogPlayers();
			string[] here = TestGame.Log.Where(PlayerLine).ToArray();
			Assert.Equal(2, here.Length);
			Assert.StartsWith("Player 1 team 0 alive true won 1 ", here[0]);

			// This side leaves through the exit menu: its message sends the owner back to select (the players as they were),
			// where the owner's process ends, printing the same lines.
			Press("start", "dpad/right", "buttonSouth");
			Assert.Equal("MainMenu", Scene);
			Until(() => alice.HasExited, 1500, "the owner's process ends");
			alice.WaitForExit(10);
			string[] aliceOutput = alice.Output;
			Assert.Contains("Scene: ChSelect_online (2)", aliceOutput.SkipWhile(l => l != "Scene: Level1 (6)"));
			Assert.Equal(here, aliceOutput.Where(PlayerLine).ToArray());
			Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
		});
	}

	internal static string[] JoinById => new[] { "+connect_lobby", SteamManager.instance.currentLobby.Id.ToString() };

	[Fact]
	public void AMemberLostAfterAMatchAbandonsTheLobby()
	{
		int port = FreePort();
		SteamOn(port, AliceId, "Alice", () =>
		{
			// The member joins by id, readies in ChSelect_online, and in the match runs right into the water.
			List<string> member = new List<string>(ToOnlineSelect(60));
			member.AddRange(new[] { "150 Gamepad buttonSouth 1", "152 Gamepad buttonSouth 0", "190 Gamepad start 1", "192 Gamepad start 0", "300 Gamepad leftStick/x 1" });
			for (int frame = 360; frame < 500; frame += 20)
			{
				member.AddRange(new[] { frame + " Gamepad buttonSouth 1", frame + 2 + " Gamepad buttonSouth 0" });
			}
			using OtherGame bob = new OtherGame(port, BobId, "Bob", member.ToArray(), 3000, JoinById);
			Launcher.RunFrames(5);
			Press("dpad/down", "buttonSouth");
			Until(() => Scene == "ChSelect_online", 120, "the Online item opens ChSelect_online");
			// Join, ready (the owner is ready at once), point at the start button, start once the member is ready.
			Press("buttonSouth", "start", "dpad/right");
			Until(() => CharacterSelectHandler_online.startButtonAvailable, 600, "the member is ready");
			Launcher.RunFrames(2);
			Press("start");
			Until(() => Scene == "Level1", 60, "the owner starts the match");
			Until(() => GameSessionHandler.GameIsPaused, 1200, "the owner wins the round");
			// Select on the results screen takes both back to ability select.
			Until(() =>
			{
				Press("select");
				return Scene == "ChSelect_online";
			}, 600, "back to ability select");
			Until(() => bob.Output.Count(l => l == "Scene: ChSelect_online (2)") == 2, 300, "the member is back in select too");

			bob.Kill();
			Until(() => TestGame.Log.Contains("A client was disconnected, abandoning lobby"), 600, "the owner abandons the lobby");
			Assert.Equal("ChSelect_online", Scene);
			Until(() => SteamManager.instance.currentLobby.MemberCount == 1, 60, "a new lobby of its own");
			TestGame.Press("Keyboard", "escape");
			Until(() => Scene == "MainMenu", 60, "back to the main menu");
			Launcher.RunFrames(2);
			Assert.Equal("game stopped: Bob was disconnected", DisconnectText);
			Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
		});
	}

	// The process that ran the hub ends: this one goes on as when Steam is gone, offline (the Online item does nothing).
	[Fact]
	public void LosingTheHubLeavesTheGameRunningOffline()
	{
		int port = FreePort();
		using OtherGame alice = new OtherGame(port, AliceId, "Alice", new string[0], 3000);
		alice.WaitFor("entered a lobby");
		SteamOn(port, BobId, "Bob", () =>
		{
			alice.Kill();
			Launcher.RunFrames(30);
			Press("dpad/down", "buttonSouth");
			Launcher.RunFrames(70);
			Assert.Equal("MainMenu", Scene);
			Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
		});
	}

	[Fact]
	public void TheOwnerSeesAMembersSquareAndKicksIt()
	{
		int port = FreePort();
		SteamOn(port, AliceId, "Alice", () =>
		{
			SteamFrame frame = UnityEngine.Object.FindObjectOfType<SteamFrame>();
			TextMeshProUGUI empty = GameObject.Find("LobbyEmptyText").GetComponent<TextMeshProUGUI>();
			Launcher.RunFrames(2);
			Assert.NotNull(frame.MyAvatar);
			Assert.True(empty.enabled);
			Assert.False(frame.squares[0].gameObject.activeSelf);

			using OtherGame bob = new OtherGame(port, BobId, "Bob", new string[0], 600, JoinById);
			Until(() => frame.squares[0].gameObject.activeSelf, 600, "the member's square shows");
			Assert.Equal("Bob", SteamManager.instance.connectedPlayers[0].steamName);
			Assert.False(empty.enabled);
			Assert.True(frame.squares[0].button.enabled);
			Assert.False(frame.squares[1].gameObject.activeSelf);

			TestGame.Click(frame.squares[0]);
			Until(() => SteamManager.instance.connectedPlayers.Count == 0, 300, "the kicked member leaves");
			Assert.Equal(1, SteamManager.instance.currentLobby.MemberCount);
			Launcher.RunFrames(2);
			Assert.False(frame.squares[0].gameObject.activeSelf);
			Assert.True(empty.enabled);
			Assert.Contains("chat message callback: Bob", bob.Output);
		});
	}

	[Fact]
	public void AJoinerOfAnotherVersionLeavesTheLobbyItCouldNotJoin()
	{
		int port = FreePort();
		SteamOn(port, AliceId, "Alice", () =>
		{
			SteamManager.instance.currentLobby.SetData("version", "0.9");
			using OtherGame bob = new OtherGame(port, BobId, "Bob", new string[0], 300, JoinById);
			Until(() => bob.Output.Any(l => l.StartsWith("Error: error joining lobby: Could not join Lobby due to version mismatch")), 600, "the joiner finds another version");
			Until(() => TestGame.Log.Contains("LobbyMemberLeft : Bob"), 120, "the joiner leaves again");
			Launcher.RunFrames(5);
			Assert.Equal(1, SteamManager.instance.currentLobby.MemberCount);
			Assert.Empty(SteamManager.instance.connectedPlayers);
		});
	}

	// A lobby member as the owner's lobby holds it: connected, with its lobby state.
	static SteamConnection Member(string name, ulong id, byte team)
	{
		SteamConnection member = new SteamConnection { steamName = name, id = id, Connected = true, lobby_isReady = true, lobby_team = team, lobby_color = team, lobby_ability1 = 2, lobby_ability2 = 3, lobby_ability3 = 4 };
		SteamManager.instance.connectedPlayers.Add(member);
		return member;
	}

	// Offline, in ChSelect_online: the start needs every member ready, the local box ready, and two teams.
	[Fact]
	public void StartNeedsEveryMemberReadyOnTwoTeams()
	{
		TestGame.Start("Gamepad");
		Launcher.RunFrames(2);
		SteamConnection bob = Member("Bob", BobId, 1);
		bob.lobby_isReady = false;
		SceneManager.LoadScene("ChSelect_online");
		Launcher.RunFrames(2);
		// Join and ready; the request waits for the owner, whose accept is given here.
		Press("buttonSouth", "start");
		Assert.Equal(CharSelectMenu.ready, LocalBox.menuState);
		CharacterSelectHandler_online.OnReadyUpAccept(new LobbyReadyPacket { steamId = SteamClient.SteamId });
		Assert.Equal(CharSelectMenu.trueReady, LocalBox.menuState);
		int team = LocalBox.playerInit.team;
		Assert.NotEqual(1, team);
		Launcher.RunFrames(2);
		Assert.False(CharacterSelectHandler_online.startButtonAvailable);

		// The member's state as its updates bring it: ready, on team 1.
		bob.lobby_isReady = true;
		bob.lobby_team = 1;
		Launcher.RunFrames(2);
		Assert.True(CharacterSelectHandler_online.startButtonAvailable);
		bob.lobby_team = (byte)team;
		Launcher.RunFrames(2);
		Assert.False(CharacterSelectHandler_online.startButtonAvailable);
		bob.lobby_team = 1;
		Launcher.RunFrames(2);
		Assert.True(CharacterSelectHandler_online.startButtonAvailable);
		Press("buttonEast");
		Assert.Equal(CharSelectMenu.select, LocalBox.menuState);
		Assert.False(CharacterSelectHandler_online.startButtonAvailable);
	}

	// An online match started as the owner's start does (HostGame, then ForceStartGame) with two members; the level loads
	// at the end of the next frame.
	static (SteamConnection bob, SteamConnection carol) StartOnlineMatch()
	{
		SteamConnection bob = Member("Bob", BobId, 1);
		SteamConnection carol = Member("Carol", CarolId, 2);
		SceneManager.LoadScene("ChSelect_online");
		Launcher.RunFrames(2);
		CharacterSelectHandler_online.localPlayerInit = new PlayerInit { inputDevice = Gamepad.current };
		SteamManager.instance.HostGame(new PlayerInit { ability0 = 2, ability1 = 3, ability2 = 4 });
		CharacterSelectHandler_online.ForceStartGame();
		Assert.Equal(3, PlayerHandler.Get().PlayerList().Count);
		Assert.True(SteamManager.networkClientHandle.hasBeenInitialized);
		return (bob, carol);
	}

	// Offline, the members' connections dropped one by one in the match.
	[Fact]
	public void AMemberLostInTheMatchIsDroppedAndTheMatchGoesOnWithTheRest()
	{
		TestGame.Start("Gamepad");
		Launcher.RunFrames(2);
		(SteamConnection bob, SteamConnection carol) = StartOnlineMatch();
		Launcher.RunFrames(2);
		Assert.Equal("Level1", Scene);
		SteamManager.instance.connectedPlayers.Remove(carol);
		Launcher.RunFrames(5);
		Assert.Equal("Level1", Scene);
		Assert.True(SteamManager.networkClientHandle.hasBeenInitialized);
		Assert.Equal("Carol", Host.disconnectedPlayerName);

		SteamManager.instance.connectedPlayers.Remove(bob);
		Launcher.RunFrames(2);
		Assert.Equal("MainMenu", Scene);
		Launcher.RunFrames(2);
		Assert.Equal("game stopped: Bob was disconnected", DisconnectText);
		Assert.DoesNotContain("A client was disconnected, abandoning lobby", TestGame.Log);
	}

	// At the largest delay the buffer grows to, a keyboard-and-mouse player in platform form still builds its input packet:
	// the cursor estimate stays inside the input history.
	[Fact]
	public void AKeyboardPlayerInPlatformFormBuildsItsPacketAtTheLargestDelay()
	{
		TestGame.Start();
		Launcher.RunFrames(2);
		UnityEngine.Object.FindObjectOfType<Host>().Init(new List<Client>(), 1, 6, Host.MaxInputDelayBufferSize);
		GameLobby.isOnlineGame = true;
		PlayerHandler.Get().SetPlayerList(new List<Player> { new Player(1, 0) { UsesKeyboardAndMouse = true, InPlatformTransform = true } });
		Host.CurrentInputAsPacket(1, 1, new TimedInputPacket[Host.MaxInputDelayBufferSize]);
	}

	// A Steam avatar's rows run top first; a texture's row 0 is its bottom row.
	[Fact]
	public void AnAvatarKeepsItsRowsTopToBottom()
	{
		byte[] data = new byte[2 * 3 * 4];
		for (int y = 0; y < 3; y++)
		{
			for (int x = 0; x < 2; x++)
			{
				data[(y * 2 + x) * 4] = (byte)(100 * y);
				data[(y * 2 + x) * 4 + 3] = 255;
			}
		}
		Texture2D texture = SteamFrame.Convert(new Steamworks.Data.Image { Width = 2, Height = 3, Data = data });
		Assert.Equal(new[] { 200f, 100f, 0f }, texture.GetPixels(0, 0, 1, 3).Select(c => Mathf.Round(c.r * 255)).ToArray());
	}
}
