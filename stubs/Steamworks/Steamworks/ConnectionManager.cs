// Stand-in for the Steam platform's ConnectionManager: the side that opened a relay connection.
using Steamworks.Data;

namespace Steamworks
{
	public class ConnectionManager
	{
		public Connection Connection { get; internal set; }

		public bool Connected { get; set; }

		public bool Connecting { get; set; }

		public virtual void OnConnected(ConnectionInfo info)
		{
			Connected = true;
			Connecting = false;
		}

		public virtual void OnDisconnected(ConnectionInfo info)
		{
			Connected = false;
			Connecting = false;
		}

		public void Close()
		{
			SteamClient.Hub?.CloseLink(Connection.Id);
			Connected = false;
			Connecting = false;
		}
	}
}
