// Stand-in for the engine's UnityEngine.Gradient: particle colours over lifetime; nothing reads the keys back, as nothing is drawn.
namespace UnityEngine
{
	public class Gradient
	{
		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
		}
	}
}
