// Stand-in for the Steam platform's SendType; the stand-in delivers every type reliably and in order.
namespace Steamworks
{
	public enum SendType
	{
		Unreliable = 0,
		NoNagle = 1,
		Reliable = 8,
	}
}
