// Stand-in for the engine's UnityEngine.Cursor: the mouse cursor's visibility and image, kept as data.
namespace UnityEngine
{
	public static class Cursor
	{
		public static bool visible { get; set; } = true;

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
		}
	}
}
