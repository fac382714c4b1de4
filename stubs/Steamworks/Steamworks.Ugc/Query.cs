// Stand-in for the Steam platform's Steamworks.Ugc namespace: the code only imports it, nothing is called.
namespace Steamworks.Ugc
{
	internal struct Query
	{
	}
}
