// Stand-in for the Steam platform's Lobby: a handle whose state comes from the hub (default Id 0: empty, every call safe).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Steamworks.Data
{
	public struct Lobby
	{
		public Lobby(SteamId id)
		{
			Id = id;
		}

		public SteamId Id { get; }

		/// <summary>
		/// Steam reports the lobby's owner; this stub takes the first member the hub lists, or id 0
		/// when it lists none.
		/// </summary>
		public Friend Owner
		{
			get
			{
				ulong[] members = MemberIds();
				return new Friend(members.Length > 0 ? members[0] : 0UL);
			}
		}

		public IEnumerable<Friend> Members
		{
			get
			{
				foreach (ulong member in MemberIds())
					yield return new Friend(member);
			}
		}

		public int MemberCount => MemberIds().Length;

		public bool IsOwnedBy(SteamId k)
		{
			return k.IsValid && Owner.Id.Value == k.Value;
		}

		public Task<RoomEnter> Join()
		{
			if (SteamClient.Hub == null)
				return Task.FromResult(RoomEnter.Error);
			return SteamClient.Hub.Join(Id);
		}

		public void Leave()
		{
			SteamClient.Hub?.Leave(Id);
		}

		public string GetData(string key)
		{
			return SteamClient.Hub?.GetData(Id, key) ?? "";
		}

		public void SetData(string key, string value)
		{
			SteamClient.Hub?.SetData(Id, key, value);
		}

		public void SetPublic()
		{
			SteamClient.Hub?.SetPublic(Id, true);
		}

		public void SetFriendsOnly()
		{
			SteamClient.Hub?.SetPublic(Id, false);
		}

		/// <summary>
		/// Steam's SetJoinable returns a bool; this stub returns nothing.
		/// </summary>
		public void SetJoinable(bool joinable)
		{
			SteamClient.Hub?.SetJoinable(Id, joinable);
		}

		public void SendChatString(string message)
		{
			SteamClient.Hub?.Chat(Id, message);
		}

		ulong[] MemberIds()
		{
			return SteamClient.Hub?.Members(Id) ?? new ulong[0];
		}
	}
}
