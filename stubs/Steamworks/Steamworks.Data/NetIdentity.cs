// Stand-in for the Steam platform's NetIdentity: who sent a relay message.
namespace Steamworks.Data
{
	public struct NetIdentity
	{
		internal NetIdentity(SteamId steamId)
		{
			SteamId = steamId;
		}

		public SteamId SteamId { get; }
	}
}
