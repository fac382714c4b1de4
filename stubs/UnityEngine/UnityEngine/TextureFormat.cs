// Stand-in for the engine's UnityEngine.TextureFormat: the pixel layout of a texture.
namespace UnityEngine
{
	public enum TextureFormat
	{
		RGBA32 = 4
	}
}
