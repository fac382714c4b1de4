// Stand-in for the Steam platform: the frames between a process and the loopback hub (a 4-byte length, an op byte, its fields).
using System;
using System.IO;

namespace Steamworks
{
	internal static class HubProtocol
	{
		// process -> hub
		public const byte Hello = 1, CreateLobby = 2, JoinLobby = 3, LeaveLobby = 4, SetData = 5, SetJoinable = 6, SetPublic = 7, Chat = 8,
			Query = 9, Listen = 10, Unlisten = 11, Connect = 12, Accept = 13, Close = 14, Send = 15;
		// hub -> process
		public const byte Welcome = 101, Refused = 102, LobbyReply = 103, QueryReply = 104, LobbyEvent = 105, ConnectRequest = 106,
			Connected = 107, Closed = 108, Message = 109;
		// kinds of LobbyEvent
		public const byte MemberJoined = 1, MemberLeft = 2, MemberDisconnected = 3, ChatMessage = 4, DataChanged = 5;

		public static byte[] Frame(byte op, Action<BinaryWriter> write)
		{
			var memory = new MemoryStream();
			var writer = new BinaryWriter(memory);
			writer.Write(0);
			writer.Write(op);
			write?.Invoke(writer);
			writer.Flush();
			byte[] frame = memory.ToArray();
			BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), frame.Length - 4);
			return frame;
		}

		// The next frame's body, op byte first; null when the stream has ended.
		public static BinaryReader Read(Stream stream)
		{
			byte[] header = new byte[4];
			if (stream.ReadAtLeast(header, 4, false) < 4)
				return null;
			int length = BitConverter.ToInt32(header, 0);
			if (length <= 0 || length > 1 << 24)
				throw new IOException("Steam stand-in: bad hub frame");
			byte[] body = new byte[length];
			if (stream.ReadAtLeast(body, length, false) < length)
				return null;
			return new BinaryReader(new MemoryStream(body));
		}
	}
}
