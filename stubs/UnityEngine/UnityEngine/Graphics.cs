// Stand-in for the engine's UnityEngine.Graphics: GPU copies; the calls do nothing.
namespace UnityEngine
{
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
		}

		public static void CopyTexture(Texture src, Texture dst)
		{
		}
	}
}
