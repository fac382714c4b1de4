// Stand-in for the Steam platform's SteamFriends: generated avatars; there is no overlay to open (the request is logged).
using System;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
	public static class SteamFriends
	{
#pragma warning disable CS0067 // nothing in the stand-in raises it
		public static event Action<Lobby, SteamId> OnGameLobbyJoinRequested;
#pragma warning restore CS0067

		// There is no overlay: the stand-in says what it was asked to open.
		public static void OpenOverlay(string type)
		{
			Console.Error.WriteLine("Steam stand-in: overlay asked to open " + type);
		}

		public static Task<Image?> GetMediumAvatarAsync(SteamId steamId)
		{
			if (!SteamClient.IsValid || !steamId.IsValid)
				return Task.FromResult<Image?>(null);
			ulong hash = steamId.Value * 0x9E3779B97F4A7C15UL;
			byte r = (byte)(64 + (hash >> 8) % 192), g = (byte)(64 + (hash >> 24) % 192), b = (byte)(64 + (hash >> 40) % 192);
			const int size = 64;
			byte[] data = new byte[size * size * 4];
			for (int y = 0; y < size; y++)
			{
				for (int x = 0; x < size; x++)
				{
					bool border = x < 4 || y < 4 || x >= size - 4 || y >= size - 4;
					int i = (y * size + x) * 4;
					data[i] = border ? (byte)(r / 2) : r;
					data[i + 1] = border ? (byte)(g / 2) : g;
					data[i + 2] = border ? (byte)(b / 2) : b;
					data[i + 3] = 255;
				}
			}
			return Task.FromResult<Image?>(new Image { Width = size, Height = size, Data = data });
		}
	}
}
