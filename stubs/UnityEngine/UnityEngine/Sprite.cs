// Stand-in for the engine's UnityEngine.Sprite: a rectangle of a texture with its pivot and pixels per unit.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		Sprite()
		{
		}

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect => rect;

		// In pixels from the rectangle's bottom left corner.
		public Vector2 pivot { get; private set; }

		public float pixelsPerUnit { get; private set; }

		// In units, relative to the pivot.
		public Bounds bounds
		{
			get
			{
				Vector2 size = new Vector2(rect.width, rect.height) / pixelsPerUnit;
				return new Bounds(size * 0.5f - pivot / pixelsPerUnit, size);
			}
		}

		// The pivot is given normalised to the rectangle, from 0 to 1.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite
			{
				texture = texture,
				rect = rect,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				pixelsPerUnit = pixelsPerUnit
			};
		}
	}
}
