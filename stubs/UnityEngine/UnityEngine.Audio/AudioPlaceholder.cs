// Stand-in placeholder for the engine namespace UnityEngine.Audio: the game's `using UnityEngine.Audio;` needs it to exist; nothing in it is used.
namespace UnityEngine.Audio
{
	internal static class AudioPlaceholder
	{
	}
}
