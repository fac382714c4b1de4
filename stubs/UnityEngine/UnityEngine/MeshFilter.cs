// Stand-in for the engine's UnityEngine.MeshFilter: the mesh a MeshRenderer draws.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}
}
