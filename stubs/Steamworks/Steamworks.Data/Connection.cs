// Stand-in for the Steam platform's Connection: a relay link through the hub (Id 0, the default, sends nothing).
namespace Steamworks.Data
{
	public struct Connection
	{
		internal Connection(uint id)
		{
			Id = id;
		}

		internal uint Id { get; }

		public Result SendMessage(byte[] data, SendType sendType = SendType.Reliable)
		{
			return SteamClient.Hub?.Send(Id, data) ?? Result.NoConnection;
		}

		public string DetailedStatus()
		{
			HubConnection hub = SteamClient.Hub;
			if (hub == null || Id == 0)
				return "no connection";
			return hub.Status(Id);
		}

		internal void Accept()
		{
			SteamClient.Hub?.Accept(Id);
		}
	}
}
