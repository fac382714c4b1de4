// Stand-in for the engine's UnityEngine.Texture: an image's size and sampling settings.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		public int width => m_Width;
		public int height => m_Height;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}
}
