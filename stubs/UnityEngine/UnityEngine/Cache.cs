// Stand-in for the engine's UnityEngine.Cache: a download cache handle; the game only declares one.
namespace UnityEngine
{
	public struct Cache
	{
	}
}
