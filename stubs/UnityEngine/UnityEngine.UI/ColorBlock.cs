// Stand-in for the engine's UnityEngine.UI.ColorBlock.
namespace UnityEngine.UI
{
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
	}
}
