// Stand-in placeholder for the engine namespace UnityEngine.Serialization: the game's `using UnityEngine.Serialization;` needs it to exist; nothing in it is used.
namespace UnityEngine.Serialization
{
	internal static class SerializationPlaceholder
	{
	}
}
