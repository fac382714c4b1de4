// Stand-in for the engine's UnityEngine.SpriteRenderer: the sprite, tint and flips it would draw with.
namespace UnityEngine
{
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }

		internal override Bounds localBounds => sprite != null ? sprite.bounds : base.localBounds;
	}
}
