// Stand-in for the engine's UnityEngine.SpriteMask: masks sprites by a sprite's shape; nothing is drawn here.
namespace UnityEngine
{
	public class SpriteMask : Renderer
	{
	}
}
