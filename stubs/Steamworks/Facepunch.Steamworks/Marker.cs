// Stand-in for the Steam platform's Facepunch.Steamworks namespace: the code only imports it, nothing is called.
namespace Facepunch.Steamworks
{
	internal static class Marker
	{
	}
}
