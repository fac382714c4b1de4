// Stand-in for the Steam platform's SteamNetworkingSockets: relay sockets and connections carried by the hub.
namespace Steamworks
{
	public static class SteamNetworkingSockets
	{
		public static T CreateRelaySocket<T>(int virtualport = 0) where T : SocketManager, new()
		{
			T socket = new T();
			SteamClient.Hub?.Listen(socket);
			return socket;
		}

		public static T ConnectRelay<T>(SteamId serverId, int virtualport = 0) where T : ConnectionManager, new()
		{
			T manager = new T();
			if (SteamClient.Hub != null)
				SteamClient.Hub.Connect(manager, serverId);
			return manager;
		}
	}
}
