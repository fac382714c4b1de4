// Stand-in for the engine's UnityEngine.CursorMode: how the cursor image is drawn.
namespace UnityEngine
{
	public enum CursorMode
	{
		Auto
	}
}
