// Stand-in placeholder for the engine namespace UnityEngine.UIElements: the game's `using UnityEngine.UIElements;` needs it to exist; nothing in it is used.
namespace UnityEngine.UIElements
{
	internal static class UIElementsPlaceholder
	{
	}
}
