// Stand-in for the engine's UnityEngine.MeshRenderer: draws the mesh of its MeshFilter; nothing is drawn here.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
