// Stand-in for the Steam platform's ConnectionInfo: passed to the connection callbacks, read by nobody.
namespace Steamworks.Data
{
	public struct ConnectionInfo
	{
	}
}
