// Stand-in for the engine's UnityEngine.TextureWrapMode: how a texture is read outside its edges.
namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat,
		Clamp
	}
}
