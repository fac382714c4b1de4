using UnityEngine;

/// <summary>
/// The particles a magnet gun shows around what it holds: particle emits from the held sprite,
/// particle_child around it. The gun plays them itself; stopping goes through here.
/// </summary>
public class HeldMagnetParticle : MonoBehaviour
{
	public ParticleSystem particle;
	public ParticleSystem particle_child;
	public float stopDelay = 0.1f;

	private float timeUntilStop = -1f;

	public void SetScale(float scale, float childScale)
	{
		ParticleSystem.ShapeModule shape = particle.shape;
		shape.scale = Vector3.one * scale;
		ParticleSystem.ShapeModule childShape = particle_child.shape;
		childShape.scale = Vector3.one * childScale;
	}

	public void SetRenderer(SpriteRenderer renderer)
	{
		ParticleSystem.ShapeModule shape = particle.shape;
		shape.spriteRenderer = renderer;
		ParticleSystem.ShapeModule childShape = particle_child.shape;
		childShape.spriteRenderer = renderer;
	}

	/// <summary>
	/// Stops the particles after stopDelay, or at the next Update once there is no sprite left to
	/// emit from.
	/// </summary>
	public void DelayedStop()
	{
		if (timeUntilStop < 0f && particle.isPlaying)
		{
			timeUntilStop = stopDelay;
		}
	}

	public void reset()
	{
		timeUntilStop = -1f;
		particle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		particle_child.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
	}

	public void Update()
	{
		if (timeUntilStop < 0f)
		{
			return;
		}
		timeUntilStop -= Time.deltaTime;
		if (timeUntilStop <= 0f || particle.shape.spriteRenderer == null)
		{
			timeUntilStop = -1f;
			particle.Stop();
			particle_child.Stop();
		}
	}
}
