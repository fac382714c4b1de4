// Stand-in for the engine's UnityEngine.ParticleSystemStopBehavior: how a particle system stops.
namespace UnityEngine
{
	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear,
		StopEmitting
	}
}
