// Stand-in for the engine's UnityEngine.FilterMode: how a texture is sampled.
namespace UnityEngine
{
	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear
	}
}
