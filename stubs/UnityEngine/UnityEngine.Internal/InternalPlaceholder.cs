// Stand-in placeholder for the engine namespace UnityEngine.Internal: the game's `using UnityEngine.Internal;` needs it to exist; nothing in it is used.
namespace UnityEngine.Internal
{
	internal static class InternalPlaceholder
	{
	}
}
