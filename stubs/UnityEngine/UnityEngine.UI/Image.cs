// Stand-in for the engine's UnityEngine.UI.Image: keeps its sprite.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}
}
