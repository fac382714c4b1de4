// Stand-in for the engine's UnityEngine.ParticleSystemShapeType: the shape particles are emitted from.
namespace UnityEngine
{
	public enum ParticleSystemShapeType
	{
		Rectangle = 18,
		SpriteRenderer = 20
	}
}
