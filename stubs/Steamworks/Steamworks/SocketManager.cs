// Stand-in for the Steam platform's SocketManager: the listening side; Receive hands queued messages to OnMessage on the calling thread.
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Steamworks.Data;

namespace Steamworks
{
	public class SocketManager
	{
		// Each message with the lobbies its sender was in when it came (see HubConnection.IsIn).
		internal readonly ConcurrentQueue<(Connection connection, SteamId sender, byte[] data, long number, long time, ulong[] lobbies)> Inbox = new ConcurrentQueue<(Connection, SteamId, byte[], long, long, ulong[])>();

		public virtual void OnConnecting(Connection connection, ConnectionInfo info)
		{
			connection.Accept();
		}

		public virtual void OnConnected(Connection connection, ConnectionInfo info)
		{
		}

		public virtual void OnDisconnected(Connection connection, ConnectionInfo info)
		{
		}

		public virtual void OnMessage(Connection connection, NetIdentity identity, IntPtr data, int size, long messageNum, long recvTime, int channel)
		{
		}

		public void Receive(int bufferSize = 32)
		{
			for (int i = 0; i < bufferSize && Inbox.TryDequeue(out var message); i++)
			{
				GCHandle pinned = GCHandle.Alloc(message.data, GCHandleType.Pinned);
				HubConnection.Delivering = (message.sender, message.lobbies);
				try
				{
					OnMessage(message.connection, new NetIdentity(message.sender), pinned.AddrOfPinnedObject(), message.data.Length, message.number, message.time, 0);
				}
				finally
				{
					HubConnection.Delivering = default;
					pinned.Free();
				}
			}
		}

		public void Close()
		{
			SteamClient.Hub?.Unlisten(this);
			Inbox.Clear();
		}
	}
}
