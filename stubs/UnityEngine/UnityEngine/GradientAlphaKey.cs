// Stand-in for the engine's UnityEngine.GradientAlphaKey: an alpha at a time of a Gradient, which keeps no keys.
namespace UnityEngine
{
	public struct GradientAlphaKey
	{
	}
}
