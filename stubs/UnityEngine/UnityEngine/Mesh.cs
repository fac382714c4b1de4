// Stand-in for the engine's UnityEngine.Mesh: geometry kept as data, held by a MeshFilter.
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; }
		public Vector2[] uv { get; set; }
		public Color[] colors { get; set; }
		public int[] triangles { get; set; }
	}
}
