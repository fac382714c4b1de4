// Stand-in for the engine's UnityEngine.RenderTextureFormat: the pixel layout of a render texture.
namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		ARGB32
	}
}
