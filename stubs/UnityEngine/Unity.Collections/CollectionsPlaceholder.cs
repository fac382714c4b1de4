// Stand-in placeholder for the engine namespace Unity.Collections: the game's `using Unity.Collections;` needs it to exist; nothing in it is used.
namespace Unity.Collections
{
	internal static class CollectionsPlaceholder
	{
	}
}
