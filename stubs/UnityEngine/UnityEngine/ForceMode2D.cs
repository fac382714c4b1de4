// Stand-in for the engine's UnityEngine.ForceMode2D: how a 2D force is applied.
namespace UnityEngine
{
	public enum ForceMode2D
	{
		Force,
		Impulse
	}
}
