// Stand-in for the engine's UnityEngine.UI.Image: keeps its sprite.
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}
}
