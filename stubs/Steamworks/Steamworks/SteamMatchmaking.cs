// Stand-in for the Steam platform's SteamMatchmaking: lobby events (raised from SteamClient.RunCallbacks), creation and the lobby list.
using System;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
	/// <summary>
	/// Unlike the real library, which asks Steam's servers, creation goes to SteamClient.Hub here,
	/// and with no hub CreateLobbyAsync yields null at once and raises no event.
	/// </summary>
	public static class SteamMatchmaking
	{
#pragma warning disable CS0067 // nothing in the stand-in raises it
		public static event Action<Lobby, uint, ushort, SteamId> OnLobbyGameCreated;
#pragma warning restore CS0067
		public static event Action<Result, Lobby> OnLobbyCreated;
		public static event Action<Lobby> OnLobbyEntered;
		public static event Action<Lobby, Friend> OnLobbyMemberJoined;
		public static event Action<Lobby, Friend, string> OnChatMessage;
		public static event Action<Lobby, Friend> OnLobbyMemberDisconnected;
		public static event Action<Lobby, Friend> OnLobbyMemberLeave;
		public static event Action<Lobby> OnLobbyDataChanged;

		public static LobbyQuery LobbyList => new LobbyQuery();

		public static Task<Lobby?> CreateLobbyAsync(int maxMembers = 100)
		{
			if (SteamClient.Hub == null)
				return Task.FromResult<Lobby?>(null);
			return SteamClient.Hub.CreateLobby(maxMembers);
		}

		internal static void RaiseLobbyCreated(Result result, Lobby lobby) => OnLobbyCreated?.Invoke(result, lobby);
		internal static void RaiseLobbyEntered(Lobby lobby) => OnLobbyEntered?.Invoke(lobby);
		internal static void RaiseLobbyMemberJoined(Lobby lobby, Friend friend) => OnLobbyMemberJoined?.Invoke(lobby, friend);
		internal static void RaiseChatMessage(Lobby lobby, Friend friend, string text) => OnChatMessage?.Invoke(lobby, friend, text);
		internal static void RaiseLobbyMemberDisconnected(Lobby lobby, Friend friend) => OnLobbyMemberDisconnected?.Invoke(lobby, friend);
		internal static void RaiseLobbyMemberLeave(Lobby lobby, Friend friend) => OnLobbyMemberLeave?.Invoke(lobby, friend);
		internal static void RaiseLobbyDataChanged(Lobby lobby) => OnLobbyDataChanged?.Invoke(lobby);
	}
}
