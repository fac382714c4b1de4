// Stand-in for the Steam platform's SteamId: a 64-bit user or lobby id.
namespace Steamworks
{
	public struct SteamId
	{
		public ulong Value;

		public uint AccountId => (uint)(Value & 0xFFFFFFFFUL);

		public bool IsValid => Value != 0;

		public static implicit operator SteamId(ulong value)
		{
			return new SteamId { Value = value };
		}

		public static implicit operator ulong(SteamId id)
		{
			return id.Value;
		}

		public override string ToString()
		{
			return Value.ToString();
		}
	}
}
