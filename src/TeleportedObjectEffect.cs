/*
 * Stands in for a teleported object. It shakes the way Shake does while counting simulation time
 * scaled by PlayerTimeScale. Once duration is exceeded it reactivates the hidden object if that
 * object still exists, spawns a particle burst there and destroys itself.
 */
using System;
using BoplFixedMath;
using UnityEngine;

public class TeleportedObjectEffect : MonoUpdatable
{
	public void Initialize(FixTransform alreadyTeleportedObject, SpriteRenderer objectRen)
	{
		this.objectToReActivate = alreadyTeleportedObject;
		// Copies the world scale of the sprite it replaces.
		base.transform.localScale = objectRen.transform.lossyScale;
	}

	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		this.fixTrans = base.GetComponent<FixTransform>();
	}
	
	public override void Init()
	{
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
		// Time is scaled by PlayerTimeScale, so a slowed player time makes the effect last longer.
		this.timePassed += SimDeltaTime * GameTime.PlayerTimeScale;
		if (this.timePassed > this.duration)
		{
			if (objectToReActivate != null && !objectToReActivate.IsDestroyed) {
				objectToReActivate.gameObject.SetActive(true);
				UnityEngine.Object.Instantiate<ParticleSystem>(this.spawnParticlePrefab, this.objectToReActivate.transform.position, Quaternion.identity);
			}
			Updater.DestroyFix(base.gameObject);
		}
		// The timer runs before this check, so when time is stopped only the shake pauses.
		if (GameTime.IsTimeStopped())
		{
			return;
		}
		Vec2 vec = Updater.RandomInsideUnitCircle() * this.strength;
		this.fixTrans.position -= this.prevShake;
		this.fixTrans.position += vec;
		this.prevShake = vec;
	}
	

	public Fix strength = Fix.One;
	
	private Vec2 prevShake;
	
	public ParticleSystem spawnParticlePrefab;
	
	private Fix timePassed;
	
	public Fix duration;
	
	private FixTransform objectToReActivate;
	
	private FixTransform fixTrans;
}
