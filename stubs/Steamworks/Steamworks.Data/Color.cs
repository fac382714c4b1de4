// Stand-in for the Steam platform's Steamworks.Data.Color: one RGBA pixel of an avatar.
namespace Steamworks.Data
{
	public struct Color
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;
	}
}
