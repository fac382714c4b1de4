// Stand-in for the engine's UnityEngine.TextMesh: text shown in the world, kept as data.
namespace UnityEngine
{
	public sealed class TextMesh : Component
	{
		public string text { get; set; }
	}
}
