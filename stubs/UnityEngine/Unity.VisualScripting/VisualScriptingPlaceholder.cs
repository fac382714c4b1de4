// Stand-in placeholder for the engine namespace Unity.VisualScripting: the game's `using Unity.VisualScripting;` needs it to exist; nothing in it is used.
namespace Unity.VisualScripting
{
	internal static class VisualScriptingPlaceholder
	{
	}
}
