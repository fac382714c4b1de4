// Stand-in for the Steam platform's SteamClient: this process's user, logged on to the loopback hub (STEAM_STANDIN_* settings).
using System;

namespace Steamworks
{
	public static class SteamClient
	{
		internal static HubConnection Hub;

		public static bool IsValid => Hub != null;

		public static bool IsLoggedOn => Hub != null && Hub.Online;

		public static SteamId SteamId { get; private set; }

		public static string Name { get; private set; }

		public static uint AppId { get; private set; }

		// Callbacks run only inside RunCallbacks, as the game asks (asyncCallbacks false).
		public static void Init(uint appid, bool asyncCallbacks)
		{
			if (Hub != null)
				return;
			if (asyncCallbacks)
				throw new NotSupportedException("Steam stand-in: callbacks run only inside RunCallbacks");
			if (!int.TryParse(Environment.GetEnvironmentVariable("STEAM_STANDIN_PORT"), out int port) || port <= 0 || port > 65535)
				throw new Exception("Steam stand-in: STEAM_STANDIN_PORT is not set, no Steam");
			if (!ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_STANDIN_USER_ID"), out ulong id) || id == 0)
				id = 76561197960265728UL + (uint)Environment.ProcessId;
			string name = Environment.GetEnvironmentVariable("STEAM_STANDIN_USER_NAME");
			if (string.IsNullOrEmpty(name))
				name = "Player " + (uint)id;
			Hub = HubConnection.Open(port, id, name);
			SteamId = id;
			Name = name;
			AppId = appid;
		}

		// Test-only: the app id a test's own call makes this client report (the full game's, for src/DLC.cs). Nothing in the
		// game, the launcher or Init calls it; Init and Shutdown set the id again.
		public static void SetAppIdForTest(uint appid)
		{
			AppId = appid;
		}

		// Losing the hub (the process that ran it ended) is Steam gone: once the callbacks that tell of it have run, the
		// client shuts down and the game goes on offline.
		public static void RunCallbacks()
		{
			if (Hub == null)
				return;
			Hub.RunCallbacks();
			if (Hub != null && Hub.Gone)
			{
				Console.Error.WriteLine("Steam stand-in: lost the hub, Steam is gone");
				Shutdown();
			}
		}

		public static void Shutdown()
		{
			HubConnection hub = Hub;
			Hub = null;
			SteamId = default;
			Name = null;
			AppId = 0;
			hub?.Close();
		}
	}
}
