// Stand-in for the Steam platform's Steamworks.Data.Image: RGBA pixels, row by row.
namespace Steamworks.Data
{
	public struct Image
	{
		public uint Width;
		public uint Height;
		public byte[] Data;

		public Color GetPixel(int x, int y)
		{
			int i = (y * (int)Width + x) * 4;
			return new Color { r = Data[i], g = Data[i + 1], b = Data[i + 2], a = Data[i + 3] };
		}
	}
}
