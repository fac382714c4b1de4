// Stand-in placeholder for the engine namespace UnityEngine.Assertions: the game's `using UnityEngine.Assertions;` needs it to exist; nothing in it is used.
namespace UnityEngine.Assertions
{
	internal static class AssertionsPlaceholder
	{
	}
}
