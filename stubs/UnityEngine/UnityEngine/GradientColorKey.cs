// Stand-in for the engine's UnityEngine.GradientColorKey: a colour at a time of a Gradient, which keeps no keys.
namespace UnityEngine
{
	public struct GradientColorKey
	{
		public GradientColorKey(Color col, float time)
		{
		}
	}
}
