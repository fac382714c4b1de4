// Stand-in for the engine's UnityEngine.RectTransform: layout values as plain data, anchored at the parent's centre.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100f, 100f);

		// With the anchors at the parent's centre the anchored position is the local position.
		public Vector2 anchoredPosition
		{
			get => new Vector2(m_LocalPosition.x, m_LocalPosition.y);
			set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z);
		}

		public Rect rect => new Rect(-sizeDelta.x * 0.5f, -sizeDelta.y * 0.5f, sizeDelta.x, sizeDelta.y);

		// Its place on the screen, in pixels from the bottom left as the mouse reads it. A canvas stands at the world's
		// origin, which is the screen's centre, one unit a pixel: a node's world position is its centre's offset from the
		// screen's centre, and its size is sizeDelta times its scale (rotation left aside).
		internal Rect screenRect
		{
			get
			{
				Vector3 centre = position;
				Vector3 scale = lossyScale;
				float width = sizeDelta.x * Mathf.Abs(scale.x);
				float height = sizeDelta.y * Mathf.Abs(scale.y);
				return new Rect(Screen.width * 0.5f + centre.x - width * 0.5f, Screen.height * 0.5f + centre.y - height * 0.5f, width, height);
			}
		}
	}
}
