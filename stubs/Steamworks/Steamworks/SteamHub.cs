// Stand-in for the Steam platform: the loopback hub shared by the game processes on one machine (users, lobbies, lobby list, relay links).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Steamworks
{
	/// <summary>
	/// Keeps the lobbies, the lobby list and the relay links that Steam keeps on its servers. It is
	/// a TCP server on the loopback address inside the first game process that finds the port free,
	/// so when that process ends, every other process loses its lobbies and links at once.
	/// </summary>
	internal class SteamHub
	{
		class Session
		{
			public ulong User;
			public string Name;
			public NetworkStream Stream;
			public bool Listening;
		}

		class HubLobby
		{
			public ulong Id;
			public int Capacity;
			public bool Joinable = true;
			public bool Public;
			public readonly List<Session> Members = new List<Session>();
			public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
		}

		class Link
		{
			public Session From;
			public Session To;
			public bool Accepted;

			// The end across from one of the two ends; null for a session that is neither.
			public Session Other(Session end)
			{
				return end == From ? To : end == To ? From : null;
			}
		}

		readonly object sync = new object();
		readonly TcpListener listener;
		readonly List<Session> sessions = new List<Session>();
		readonly List<HubLobby> lobbies = new List<HubLobby>();
		readonly Dictionary<uint, Link> links = new Dictionary<uint, Link>();
		ulong lastLobby = 109775240000000000UL;
		uint lastSession;

		SteamHub(TcpListener listener)
		{
			this.listener = listener;
		}

		public static void TryStart(int port)
		{
			var listener = new TcpListener(IPAddress.Loopback, port);
			try
			{
				listener.Start();
			}
			catch (SocketException)
			{
				return;
			}
			var hub = new SteamHub(listener);
			new Thread(hub.AcceptLoop) { IsBackground = true, Name = "steam hub" }.Start();
		}

		void AcceptLoop()
		{
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				client.NoDelay = true;
				new Thread(() => Serve(client)) { IsBackground = true, Name = "steam hub session" }.Start();
			}
		}

		void Serve(TcpClient client)
		{
			Session session = null;
			try
			{
				NetworkStream stream = client.GetStream();
				BinaryReader frame = HubProtocol.Read(stream);
				if (frame == null || frame.ReadByte() != HubProtocol.Hello)
					return;
				ulong user = frame.ReadUInt64();
				string name = frame.ReadString();
				lock (sync)
				{
					if (sessions.Exists(s => s.User == user))
					{
						stream.Write(HubProtocol.Frame(HubProtocol.Refused, w => w.Write("user " + user + " is already logged on")));
						return;
					}
					session = new Session { User = user, Name = name, Stream = stream };
					sessions.Add(session);
					uint number = ++lastSession;
					Send(session, HubProtocol.Frame(HubProtocol.Welcome, w => w.Write(number)));
				}
				while ((frame = HubProtocol.Read(stream)) != null)
				{
					lock (sync)
						Handle(session, frame);
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
			{
			}
			finally
			{
				lock (sync)
				{
					if (session != null)
						Drop(session);
				}
				client.Close();
			}
		}

		void Handle(Session session, BinaryReader r)
		{
			byte op = r.ReadByte();
			switch (op)
			{
				case HubProtocol.CreateLobby:
				{
					int request = r.ReadInt32();
					var lobby = new HubLobby { Id = ++lastLobby, Capacity = r.ReadInt32() };
					lobby.Members.Add(session);
					lobbies.Add(lobby);
					Send(session, HubProtocol.Frame(HubProtocol.LobbyReply, w =>
					{
						w.Write(request);
						w.Write((byte)RoomEnter.Success);
						WriteLobby(w, lobby);
					}));
					break;
				}
				case HubProtocol.JoinLobby:
				{
					int request = r.ReadInt32();
					HubLobby lobby = Find(r.ReadUInt64());
					bool member = lobby != null && lobby.Members.Contains(session);
					RoomEnter result = lobby == null ? RoomEnter.DoesntExist
						: member ? RoomEnter.Success
						: !lobby.Joinable ? RoomEnter.NotAllowed
						: lobby.Members.Count >= lobby.Capacity ? RoomEnter.Full
						: RoomEnter.Success;
					if (result == RoomEnter.Success && !member)
						lobby.Members.Add(session);
					Send(session, HubProtocol.Frame(HubProtocol.LobbyReply, w =>
					{
						w.Write(request);
						w.Write((byte)result);
						if (result == RoomEnter.Success)
							WriteLobby(w, lobby);
					}));
					if (result == RoomEnter.Success && !member)
						Tell(lobby, session, HubProtocol.MemberJoined, session, "");
					break;
				}
				case HubProtocol.LeaveLobby:
					Leave(session, Find(r.ReadUInt64()), HubProtocol.MemberLeft);
					break;
				case HubProtocol.SetData:
				{
					HubLobby lobby = Owned(session, r.ReadUInt64());
					string key = r.ReadString();
					string value = r.ReadString();
					if (lobby != null)
					{
						lobby.Data[key] = value;
						Tell(lobby, null, HubProtocol.DataChanged, session, "");
					}
					break;
				}
				case HubProtocol.SetJoinable:
				{
					HubLobby lobby = Owned(session, r.ReadUInt64());
					bool joinable = r.ReadBoolean();
					if (lobby != null)
						lobby.Joinable = joinable;
					break;
				}
				case HubProtocol.SetPublic:
				{
					HubLobby lobby = Owned(session, r.ReadUInt64());
					bool isPublic = r.ReadBoolean();
					if (lobby != null)
						lobby.Public = isPublic;
					break;
				}
				case HubProtocol.Chat:
				{
					HubLobby lobby = Find(r.ReadUInt64());
					string text = r.ReadString();
					if (lobby != null && lobby.Members.Contains(session))
						Tell(lobby, null, HubProtocol.ChatMessage, session, text);
					break;
				}
				case HubProtocol.Query:
					Query(session, r);
					break;
				case HubProtocol.Listen:
					session.Listening = true;
					break;
				case HubProtocol.Unlisten:
					session.Listening = false;
					break;
				case HubProtocol.Connect:
				{
					uint id = r.ReadUInt32();
					ulong target = r.ReadUInt64();
					Session to = sessions.Find(s => s.User == target && s.Listening);
					if (to == null || links.ContainsKey(id))
					{
						Send(session, HubProtocol.Frame(HubProtocol.Closed, w => w.Write(id)));
						break;
					}
					links[id] = new Link { From = session, To = to };
					Send(to, HubProtocol.Frame(HubProtocol.ConnectRequest, w =>
					{
						w.Write(id);
						w.Write(session.User);
					}));
					break;
				}
				case HubProtocol.Accept:
				{
					uint id = r.ReadUInt32();
					if (links.TryGetValue(id, out Link link) && link.To == session && !link.Accepted)
					{
						link.Accepted = true;
						Send(link.From, HubProtocol.Frame(HubProtocol.Connected, w => w.Write(id)));
					}
					break;
				}
				case HubProtocol.Close:
				{
					uint id = r.ReadUInt32();
					if (links.TryGetValue(id, out Link link) && link.Other(session) is Session other)
					{
						links.Remove(id);
						Send(other, HubProtocol.Frame(HubProtocol.Closed, w => w.Write(id)));
					}
					break;
				}
				case HubProtocol.Send:
				{
					uint id = r.ReadUInt32();
					byte[] data = r.ReadBytes(r.ReadInt32());
					if (links.TryGetValue(id, out Link link) && link.Accepted && link.Other(session) is Session other)
					{
						Send(other, HubProtocol.Frame(HubProtocol.Message, w =>
						{
							w.Write(id);
							w.Write(data.Length);
							w.Write(data);
						}));
					}
					break;
				}
			}
		}

		void Query(Session session, BinaryReader r)
		{
			int request = r.ReadInt32();
			int maxResults = r.ReadInt32();
			int slotsAvailable = r.ReadInt32();
			var filters = new (bool notEqual, string key, string value)[r.ReadInt32()];
			for (int i = 0; i < filters.Length; i++)
				filters[i] = (r.ReadBoolean(), r.ReadString(), r.ReadString());
			var found = new List<ulong>();
			foreach (HubLobby lobby in lobbies)
			{
				if (maxResults > 0 && found.Count >= maxResults)
					break;
				if (!lobby.Public || !lobby.Joinable || lobby.Capacity - lobby.Members.Count < slotsAvailable)
					continue;
				if (Array.TrueForAll(filters, f => Matches(lobby, f.notEqual, f.key, f.value)))
					found.Add(lobby.Id);
			}
			Send(session, HubProtocol.Frame(HubProtocol.QueryReply, w =>
			{
				w.Write(request);
				w.Write(found.Count);
				foreach (ulong id in found)
					w.Write(id);
			}));
		}

		static bool Matches(HubLobby lobby, bool notEqual, string key, string value)
		{
			lobby.Data.TryGetValue(key, out string own);
			if (!notEqual)
				return (own ?? "") == value;
			return !(int.TryParse(own, out int a) && int.TryParse(value, out int b) && a == b);
		}

		void Leave(Session session, HubLobby lobby, byte kind)
		{
			if (lobby == null || !lobby.Members.Remove(session))
				return;
			if (lobby.Members.Count == 0)
				lobbies.Remove(lobby);
			else
				Tell(lobby, null, kind, session, "");
		}

		void Drop(Session session)
		{
			sessions.Remove(session);
			foreach (HubLobby lobby in lobbies.ToArray())
				Leave(session, lobby, HubProtocol.MemberDisconnected);
			foreach (KeyValuePair<uint, Link> link in new List<KeyValuePair<uint, Link>>(links))
			{
				Session other = link.Value.Other(session);
				if (other == null)
					continue;
				links.Remove(link.Key);
				if (other != session)
					Send(other, HubProtocol.Frame(HubProtocol.Closed, w => w.Write(link.Key)));
			}
		}

		// A lobby event to every member but one, carrying the lobby as it is now.
		void Tell(HubLobby lobby, Session except, byte kind, Session friend, string text)
		{
			byte[] frame = HubProtocol.Frame(HubProtocol.LobbyEvent, w =>
			{
				w.Write(kind);
				w.Write(friend.User);
				w.Write(friend.Name);
				w.Write(text ?? "");
				WriteLobby(w, lobby);
			});
			foreach (Session member in lobby.Members)
			{
				if (member != except)
					Send(member, frame);
			}
		}

		static void WriteLobby(BinaryWriter w, HubLobby lobby)
		{
			w.Write(lobby.Id);
			w.Write(lobby.Members.Count);
			foreach (Session member in lobby.Members)
			{
				w.Write(member.User);
				w.Write(member.Name);
			}
			w.Write(lobby.Data.Count);
			foreach (KeyValuePair<string, string> pair in lobby.Data)
			{
				w.Write(pair.Key);
				w.Write(pair.Value);
			}
		}

		HubLobby Find(ulong id)
		{
			return lobbies.Find(l => l.Id == id);
		}

		HubLobby Owned(Session session, ulong id)
		{
			HubLobby lobby = Find(id);
			return lobby != null && lobby.Members[0] == session ? lobby : null;
		}

		static void Send(Session session, byte[] frame)
		{
			try
			{
				session.Stream.Write(frame, 0, frame.Length);
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
			}
		}
	}
}
