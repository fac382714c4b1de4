// Stand-in for the Steam platform's Friend: another user as this process knows it from the lobbies it is in.
using Steamworks.Data;

namespace Steamworks
{
	public struct Friend
	{
		public SteamId Id;

		public Friend(SteamId steamid)
		{
			Id = steamid;
		}

		public string Name => SteamClient.Hub?.NameOf(Id) ?? "";

		public bool IsMe => Id.IsValid && Id.Value == SteamClient.SteamId.Value;

		public bool IsIn(SteamId lobbyId)
		{
			return SteamClient.Hub != null && SteamClient.Hub.IsIn(Id, lobbyId);
		}
	}
}
