// Stand-in for the Steam platform's Achievement: an identifier whose state is kept per user by SteamUserStats.
namespace Steamworks.Data
{
	public struct Achievement
	{
		internal Achievement(string identifier)
		{
			Identifier = identifier;
		}

		public string Identifier { get; }

		public bool State => SteamUserStats.IsAchieved(Identifier);

		public bool Trigger()
		{
			return SteamUserStats.Trigger(Identifier);
		}
	}
}
