// Stand-in for the Steam platform's Result codes.
namespace Steamworks
{
	public enum Result
	{
		OK = 1,
		NoConnection = 3,
	}
}
