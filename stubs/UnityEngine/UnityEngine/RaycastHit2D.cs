// Stand-in for the engine's UnityEngine.RaycastHit2D: a ray hit; the game only declares buffers of them.
namespace UnityEngine
{
	public struct RaycastHit2D
	{
	}
}
