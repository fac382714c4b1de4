// Stand-in for the Steam platform's RoomEnter: the answer to joining a lobby.
namespace Steamworks
{
	public enum RoomEnter
	{
		Success = 1,
		DoesntExist = 2,
		NotAllowed = 3,
		Full = 4,
		Error = 5,
	}
}
