// Stand-in for the engine's UnityEngine.ParticleSystemStopAction: what happens when a particle system has finished.
namespace UnityEngine
{
	public enum ParticleSystemStopAction
	{
		None,
		Destroy
	}
}
