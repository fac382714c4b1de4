// Stand-in for the engine's UnityEngine.ParticleSystemCurveMode: how a MinMaxCurve gives its value.
namespace UnityEngine
{
	public enum ParticleSystemCurveMode
	{
		Constant,
		TwoConstants = 3
	}
}
