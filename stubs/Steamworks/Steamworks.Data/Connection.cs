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
			if (SteamClient.Hub == null || Id == 0)
				return Result.NoConnection;
			return SteamClient.Hub.Send(Id, data);
		}

		public string DetailedStatus()
		{
			if (SteamClient.Hub == null || Id == 0)
				return "no connection";
			return SteamClient.Hub.Status(Id);
		}

		internal void Accept()
		{
			SteamClient.Hub?.Accept(Id);
		}
	}
}
