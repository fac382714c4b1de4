// Stand-in placeholder for the engine namespace UnityEngine.U2D: the game's `using UnityEngine.U2D;` needs it to exist; nothing in it is used.
namespace UnityEngine.U2D
{
	internal static class U2DPlaceholder
	{
	}
}
