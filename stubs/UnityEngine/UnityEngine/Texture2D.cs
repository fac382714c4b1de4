// Stand-in for the engine's UnityEngine.Texture2D: an image whose pixels are kept in memory.
namespace UnityEngine
{
	public sealed class Texture2D : Texture
	{
		static Texture2D black;

		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_Width = width;
			m_Height = height;
		}

		public static Texture2D blackTexture
		{
			get
			{
				if (black == null)
				{
					black = new Texture2D(4, 4);
					black.SetPixels(0, 0, 4, 4, new[]
					{
						Color.black, Color.black, Color.black, Color.black,
						Color.black, Color.black, Color.black, Color.black,
						Color.black, Color.black, Color.black, Color.black,
						Color.black, Color.black, Color.black, Color.black
					});
				}
				return black;
			}
		}

		Color[] Pixels => pixels ?? (pixels = new Color[m_Width * m_Height]);

		// Outside the image, as the engine's default repeat wrapping reads.
		int Index(int x, int y)
		{
			x %= m_Width;
			y %= m_Height;
			return (y < 0 ? y + m_Height : y) * m_Width + (x < 0 ? x + m_Width : x);
		}

		public void SetPixel(int x, int y, Color color)
		{
			Pixels[Index(x, y)] = color;
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					Pixels[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
				}
			}
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					result[j * blockWidth + i] = Pixels[(y + j) * m_Width + x + i];
				}
			}
			return result;
		}

		public void Apply()
		{
		}

		/// <summary>
		/// Both Apply overloads do nothing here; in Unity, Apply uploads the pixel changes to the
		/// GPU, and with makeNoLongerReadable set it frees the readable copy, after which reading
		/// pixels fails.
		/// </summary>
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}
	}
}
