// Stand-in placeholder for the engine namespace UnityEngine.Rendering: the game's `using UnityEngine.Rendering;` needs it to exist; nothing in it is used.
namespace UnityEngine.Rendering
{
	internal static class RenderingPlaceholder
	{
	}
}
