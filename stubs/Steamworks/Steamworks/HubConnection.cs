// Stand-in for the Steam platform: this process's link to the loopback hub, what the hub has told it, and the queue RunCallbacks empties.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
	/// <summary>
	/// Carries lobby and relay traffic over one TCP socket to a hub on the loopback address, unlike
	/// Steam, which goes through the Steam client to its servers. Every process that uses the same
	/// port therefore shares one set of lobbies and links, and they last only as long as the
	/// process that runs the hub.
	/// </summary>
	internal class HubConnection
	{
		class LobbyState
		{
			public ulong[] Members;
			public Dictionary<string, string> Data = new Dictionary<string, string>();
		}

		class Link
		{
			public ulong Remote;
			public ConnectionManager Manager; // null on the accepting side
			public bool Accepted;
			public long Messages;
		}

		readonly TcpClient tcp;
		readonly NetworkStream stream;
		readonly uint session;
		readonly object sync = new object();
		readonly ConcurrentQueue<Action> callbacks = new ConcurrentQueue<Action>();
		readonly Dictionary<ulong, LobbyState> lobbies = new Dictionary<ulong, LobbyState>();
		readonly Dictionary<ulong, string> names = new Dictionary<ulong, string>();
		readonly Dictionary<int, Action<BinaryReader>> requests = new Dictionary<int, Action<BinaryReader>>();
		readonly Dictionary<uint, Link> links = new Dictionary<uint, Link>();
		readonly Stopwatch clock = Stopwatch.StartNew();
		SocketManager listener;
		int lastRequest;
		uint lastLink;
		volatile bool online = true;
		bool gone;

		HubConnection(TcpClient tcp, uint session)
		{
			this.tcp = tcp;
			stream = tcp.GetStream();
			this.session = session;
		}

		public bool Online => online;

		// Set by the last callback that tells of the hub's loss.
		public bool Gone => gone;

		// Logs on to the hub on 127.0.0.1:port, starting the hub in this process when none answers there.
		public static HubConnection Open(int port, ulong user, string name)
		{
			TcpClient tcp = Dial(port);
			if (tcp == null)
			{
				SteamHub.TryStart(port);
				tcp = Dial(port);
			}
			if (tcp == null)
				throw new Exception("Steam stand-in: no hub on 127.0.0.1:" + port);
			BinaryReader answer;
			try
			{
				tcp.ReceiveTimeout = 5000;
				tcp.GetStream().Write(HubProtocol.Frame(HubProtocol.Hello, w =>
				{
					w.Write(user);
					w.Write(name);
				}));
				answer = HubProtocol.Read(tcp.GetStream());
				tcp.ReceiveTimeout = 0;
			}
			catch (Exception e) when (e is IOException || e is SocketException)
			{
				tcp.Close();
				throw new Exception("Steam stand-in: the hub on 127.0.0.1:" + port + " did not answer", e);
			}
			byte op = answer == null ? (byte)0 : answer.ReadByte();
			if (op != HubProtocol.Welcome)
			{
				tcp.Close();
				throw new Exception("Steam stand-in: the hub refused to log on: " + (op == HubProtocol.Refused ? answer.ReadString() : "no answer"));
			}
			var hub = new HubConnection(tcp, answer.ReadUInt32());
			hub.names[user] = name;
			new Thread(hub.ReadLoop) { IsBackground = true, Name = "steam hub reader" }.Start();
			return hub;
		}

		static TcpClient Dial(int port)
		{
			var tcp = new TcpClient();
			try
			{
				tcp.Connect(IPAddress.Loopback, port);
				tcp.NoDelay = true;
				return tcp;
			}
			catch (SocketException)
			{
				tcp.Dispose();
				return null;
			}
		}

		public void Close()
		{
			online = false;
			tcp.Close();
		}

		// Runs what was queued before this call; what those callbacks queue waits for the next call.
		// A task completed here goes on with the game's await inside this call, on the game's thread.
		public void RunCallbacks()
		{
			for (int n = callbacks.Count; n > 0 && callbacks.TryDequeue(out Action callback); n--)
				callback();
		}

		void Enqueue(Action callback)
		{
			callbacks.Enqueue(callback);
		}

		bool Write(byte op, Action<BinaryWriter> body)
		{
			byte[] frame = HubProtocol.Frame(op, body);
			try
			{
				lock (stream)
					stream.Write(frame, 0, frame.Length);
				return true;
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
				return false;
			}
		}

		// Registers the handler of a hub answer; it gets null when the hub is gone.
		int Request(Action<BinaryReader> answer)
		{
			lock (sync)
			{
				if (online)
				{
					requests[++lastRequest] = answer;
					return lastRequest;
				}
			}
			answer(null);
			return 0;
		}

		public Task<Lobby?> CreateLobby(int maxMembers)
		{
			var task = new TaskCompletionSource<Lobby?>();
			int request = Request(answer =>
			{
				ulong id = 0;
				if (answer != null && answer.ReadByte() == (byte)RoomEnter.Success)
				{
					ReadLobby(answer, true, out id);
					Console.Error.WriteLine("Steam stand-in: created lobby " + id);
				}
				Enqueue(() =>
				{
					if (id == 0)
					{
						task.SetResult(null);
						return;
					}
					var lobby = new Lobby(id);
					task.SetResult(lobby);
					Enqueue(() =>
					{
						SteamMatchmaking.RaiseLobbyCreated(Result.OK, lobby);
						SteamMatchmaking.RaiseLobbyEntered(lobby);
					});
				});
			});
			Write(HubProtocol.CreateLobby, w =>
			{
				w.Write(request);
				w.Write(maxMembers);
			});
			return task.Task;
		}

		public Task<RoomEnter> Join(ulong lobbyId)
		{
			var task = new TaskCompletionSource<RoomEnter>();
			int request = Request(answer =>
			{
				RoomEnter result = answer == null ? RoomEnter.Error : (RoomEnter)answer.ReadByte();
				if (result == RoomEnter.Success)
					ReadLobby(answer, true, out _);
				Enqueue(() =>
				{
					task.SetResult(result);
					if (result != RoomEnter.Success)
						return;
					Enqueue(() =>
					{
						var lobby = new Lobby(lobbyId);
						SteamMatchmaking.RaiseLobbyEntered(lobby);
						SteamMatchmaking.RaiseLobbyDataChanged(lobby);
					});
				});
			});
			Write(HubProtocol.JoinLobby, w =>
			{
				w.Write(request);
				w.Write(lobbyId);
			});
			return task.Task;
		}

		public Task<Lobby[]> Query(int maxResults, int slotsAvailable, (bool notEqual, string key, string value)[] filters)
		{
			var task = new TaskCompletionSource<Lobby[]>();
			int request = Request(answer =>
			{
				int count = answer == null ? 0 : answer.ReadInt32();
				Lobby[] found = count == 0 ? null : new Lobby[count];
				for (int i = 0; i < count; i++)
					found[i] = new Lobby(answer.ReadUInt64());
				Enqueue(() => task.SetResult(found));
			});
			Write(HubProtocol.Query, w =>
			{
				w.Write(request);
				w.Write(maxResults);
				w.Write(slotsAvailable);
				w.Write(filters.Length);
				foreach (var filter in filters)
				{
					w.Write(filter.notEqual);
					w.Write(filter.key ?? "");
					w.Write(filter.value ?? "");
				}
			});
			return task.Task;
		}

		public void Leave(ulong lobbyId)
		{
			lock (sync)
				lobbies.Remove(lobbyId);
			Write(HubProtocol.LeaveLobby, w => w.Write(lobbyId));
		}

		public void SetData(ulong lobbyId, string key, string value)
		{
			Write(HubProtocol.SetData, w =>
			{
				w.Write(lobbyId);
				w.Write(key ?? "");
				w.Write(value ?? "");
			});
		}

		public void SetJoinable(ulong lobbyId, bool joinable)
		{
			Write(HubProtocol.SetJoinable, w =>
			{
				w.Write(lobbyId);
				w.Write(joinable);
			});
		}

		public void SetPublic(ulong lobbyId, bool isPublic)
		{
			Write(HubProtocol.SetPublic, w =>
			{
				w.Write(lobbyId);
				w.Write(isPublic);
			});
		}

		public void Chat(ulong lobbyId, string text)
		{
			Write(HubProtocol.Chat, w =>
			{
				w.Write(lobbyId);
				w.Write(text ?? "");
			});
		}

		public ulong[] Members(ulong lobbyId)
		{
			lock (sync)
				return lobbies.TryGetValue(lobbyId, out LobbyState lobby) ? lobby.Members : new ulong[0];
		}

		/// <summary>
		/// Data is kept only for lobbies this process is in, so a lobby that a Query found gives ""
		/// for every key here. In Steam, lobbies returned by a lobby list carry their data.
		/// </summary>
		public string GetData(ulong lobbyId, string key)
		{
			lock (sync)
				return lobbies.TryGetValue(lobbyId, out LobbyState lobby) && lobby.Data.TryGetValue(key, out string value) ? value : "";
		}

		// The message SocketManager.Receive is handing to the game: its sender and the lobbies the sender was in when it came.
		internal static (ulong sender, ulong[] lobbies) Delivering;

		// A member's messages sent before it left still come from the lobby, as the lobby events and the messages reach the
		// game in the order they were sent.
		public bool IsIn(ulong user, ulong lobbyId)
		{
			if (Delivering.lobbies != null && Delivering.sender == user && Array.IndexOf(Delivering.lobbies, lobbyId) >= 0)
				return true;
			lock (sync)
				return lobbies.TryGetValue(lobbyId, out LobbyState lobby) && Array.IndexOf(lobby.Members, user) >= 0;
		}

		public string NameOf(ulong user)
		{
			lock (sync)
				return names.TryGetValue(user, out string name) ? name : "";
		}

		public void Listen(SocketManager socket)
		{
			lock (sync)
				listener = socket;
			Write(HubProtocol.Listen, null);
		}

		public void Unlisten(SocketManager socket)
		{
			var closing = new List<uint>();
			lock (sync)
			{
				if (listener != socket)
					return;
				listener = null;
				foreach (KeyValuePair<uint, Link> link in links)
				{
					if (link.Value.Manager == null)
						closing.Add(link.Key);
				}
				foreach (uint id in closing)
					links.Remove(id);
			}
			foreach (uint id in closing)
				Write(HubProtocol.Close, w => w.Write(id));
			Write(HubProtocol.Unlisten, null);
		}

		public void Connect(ConnectionManager manager, SteamId target)
		{
			if (!online)
				return;
			uint id;
			lock (sync)
			{
				lastLink = lastLink % 0xFFFF + 1;
				id = session << 16 | lastLink;
				links[id] = new Link { Remote = target.Value, Manager = manager };
			}
			manager.Connection = new Connection(id);
			manager.Connecting = true;
			Write(HubProtocol.Connect, w =>
			{
				w.Write(id);
				w.Write(target.Value);
			});
		}

		public void Accept(uint id)
		{
			lock (sync)
			{
				if (!links.TryGetValue(id, out Link link) || link.Manager != null)
					return;
				link.Accepted = true;
			}
			Write(HubProtocol.Accept, w => w.Write(id));
		}

		public void CloseLink(uint id)
		{
			lock (sync)
			{
				if (!links.Remove(id))
					return;
			}
			Write(HubProtocol.Close, w => w.Write(id));
		}

		public Result Send(uint id, byte[] data)
		{
			lock (sync)
			{
				if (!links.ContainsKey(id))
					return Result.NoConnection;
			}
			bool sent = Write(HubProtocol.Send, w =>
			{
				w.Write(id);
				w.Write(data.Length);
				w.Write(data);
			});
			return sent ? Result.OK : Result.NoConnection;
		}

		public string Status(uint id)
		{
			lock (sync)
			{
				if (!links.TryGetValue(id, out Link link))
					return "connection " + id + ": closed";
				bool up = link.Manager == null ? link.Accepted : link.Manager.Connected;
				return "connection " + id + " with " + link.Remote + ": " + (up ? "connected" : "connecting") + ", " + link.Messages + " messages received";
			}
		}

		void ReadLoop()
		{
			try
			{
				BinaryReader frame;
				while ((frame = HubProtocol.Read(stream)) != null)
					Handle(frame);
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
			{
			}
			Lost();
		}

		void Handle(BinaryReader r)
		{
			byte op = r.ReadByte();
			switch (op)
			{
				case HubProtocol.LobbyReply:
				case HubProtocol.QueryReply:
				{
					Action<BinaryReader> answer;
					lock (sync)
						requests.Remove(r.ReadInt32(), out answer);
					answer?.Invoke(r);
					break;
				}
				case HubProtocol.LobbyEvent:
					LobbyEvent(r);
					break;
				case HubProtocol.ConnectRequest:
				{
					uint id = r.ReadUInt32();
					ulong from = r.ReadUInt64();
					lock (sync)
						links[id] = new Link { Remote = from };
					Enqueue(() => Incoming(id));
					break;
				}
				case HubProtocol.Connected:
				{
					uint id = r.ReadUInt32();
					Enqueue(() =>
					{
						Link link;
						lock (sync)
							links.TryGetValue(id, out link);
						link?.Manager?.OnConnected(default);
					});
					break;
				}
				case HubProtocol.Closed:
				{
					uint id = r.ReadUInt32();
					lock (sync)
					{
						if (links.Remove(id, out Link link))
							Enqueue(Disconnected(id, link));
					}
					break;
				}
				case HubProtocol.Message:
				{
					uint id = r.ReadUInt32();
					byte[] data = r.ReadBytes(r.ReadInt32());
					lock (sync)
					{
						// What reaches the opening side is never read by the game, so only the listener's side is queued.
						if (links.TryGetValue(id, out Link link) && link.Manager == null && listener != null)
						{
							var senderLobbies = new List<ulong>();
							foreach (KeyValuePair<ulong, LobbyState> lobby in lobbies)
							{
								if (Array.IndexOf(lobby.Value.Members, link.Remote) >= 0)
									senderLobbies.Add(lobby.Key);
							}
							listener.Inbox.Enqueue((new Connection(id), link.Remote, data, ++link.Messages, clock.Elapsed.Ticks / TimeSpan.TicksPerMicrosecond, senderLobbies.ToArray()));
						}
					}
					break;
				}
			}
		}

		// An incoming relay connection, at RunCallbacks: the listener's OnConnecting accepts it (or not), then OnConnected.
		void Incoming(uint id)
		{
			Link link;
			SocketManager socket;
			lock (sync)
			{
				links.TryGetValue(id, out link);
				socket = listener;
			}
			if (link == null)
				return;
			if (socket == null)
			{
				CloseLink(id);
				return;
			}
			var connection = new Connection(id);
			socket.OnConnecting(connection, default);
			if (link.Accepted)
				socket.OnConnected(connection, default);
			else
				CloseLink(id);
		}

		// Called under sync with a link just removed: the callback that tells the game.
		Action Disconnected(uint id, Link link)
		{
			if (link.Manager != null)
				return () => link.Manager.OnDisconnected(default);
			SocketManager socket = listener;
			if (link.Accepted)
				return () => socket?.OnDisconnected(new Connection(id), default);
			return () => { };
		}

		void LobbyEvent(BinaryReader r)
		{
			byte kind = r.ReadByte();
			ulong user = r.ReadUInt64();
			string name = r.ReadString();
			string text = r.ReadString();
			lock (sync)
				names[user] = name;
			if (!ReadLobby(r, false, out ulong id))
				return;
			var lobby = new Lobby(id);
			var friend = new Friend(user);
			switch (kind)
			{
				case HubProtocol.MemberJoined:
					Enqueue(() => SteamMatchmaking.RaiseLobbyMemberJoined(lobby, friend));
					break;
				case HubProtocol.MemberLeft:
					Enqueue(() => SteamMatchmaking.RaiseLobbyMemberLeave(lobby, friend));
					break;
				case HubProtocol.MemberDisconnected:
					Enqueue(() => SteamMatchmaking.RaiseLobbyMemberDisconnected(lobby, friend));
					break;
				case HubProtocol.ChatMessage:
					Enqueue(() => SteamMatchmaking.RaiseChatMessage(lobby, friend, text));
					break;
				case HubProtocol.DataChanged:
					Enqueue(() => SteamMatchmaking.RaiseLobbyDataChanged(lobby));
					break;
			}
		}

		// Takes in a lobby as the hub sent it; a lobby this process is not in is only taken when entering it.
		bool ReadLobby(BinaryReader r, bool entering, out ulong id)
		{
			id = r.ReadUInt64();
			var lobby = new LobbyState { Members = new ulong[r.ReadInt32()] };
			lock (sync)
			{
				for (int i = 0; i < lobby.Members.Length; i++)
				{
					lobby.Members[i] = r.ReadUInt64();
					names[lobby.Members[i]] = r.ReadString();
				}
				int count = r.ReadInt32();
				for (int i = 0; i < count; i++)
					lobby.Data[r.ReadString()] = r.ReadString();
				if (!entering && !lobbies.ContainsKey(id))
					return false;
				lobbies[id] = lobby;
				return true;
			}
		}

		// The hub is gone: pending answers fail, then one callback ends every relay connection and marks the hub gone, so
		// the game learns all of it within one RunCallbacks. No lobby is left.
		void Lost()
		{
			var failed = new List<Action<BinaryReader>>();
			var ended = new List<Action>();
			lock (sync)
			{
				online = false;
				failed.AddRange(requests.Values);
				requests.Clear();
				foreach (KeyValuePair<uint, Link> link in links)
					ended.Add(Disconnected(link.Key, link.Value));
				links.Clear();
				lobbies.Clear();
			}
			foreach (Action<BinaryReader> answer in failed)
				answer(null);
			Enqueue(() =>
			{
				foreach (Action end in ended)
					end();
				gone = true;
			});
		}
	}
}
