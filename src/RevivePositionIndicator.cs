/*
 * Marks where a player will revive. It takes the player's id and tints its particles with that
 * player's shadow colour, keeps its body inside the camera bounds and above the water each tick,
 * and on End either removes itself at once or lets its particles finish first.
 */
using System;
using BoplFixedMath;
using UnityEngine;

public class RevivePositionIndicator : MonoUpdatable, IPlayerIdHolder, ISpell
{
	public Vec2 GetPos()
	{
		return this.fixTrans.position;
	}

	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		this.particle = base.GetComponent<ParticleSystem>();
		this.fixTrans = base.GetComponent<FixTransform>();
		this.body = base.GetComponent<BoplBody>();
		this.hurtbox = base.GetComponent<DPhysicsCircle>();
	}

	public int GetPlayerId()
	{
		return this.id;
	}

	public Material GetPlayerMaterial()
	{
		return null;
	}

	public void SetPlayerId(int id)
	{
		this.id = id;
		Player player = PlayerHandler.Get().GetPlayer(id);
		bool canTint = player != null && this.particle != null;
		if (canTint)
		{
			ParticleSystem.MainModule main = this.particle.main;
			main.startColor = player.Color.GetColor("_ShadowColor");
		}
	}

	public override void Init()
	{
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
		Vec2 pos = this.body.position;
		Vec2 inset = new Vec2((Fix)2L, (Fix)2L);
		// The position is clamped 2 units inside the camera's max bounds and then raised to the
		// water line, except on space levels.
		pos = SceneBounds.ClampInsideCameraMaxBounds(pos, inset);
		bool isBelowWater = pos.y < SceneBounds.WaterHeight && !Constants.isSpaceLevel;
		if (isBelowWater)
		{
			pos.y = SceneBounds.WaterHeight;
		}
		this.body.position = pos;
	}

	public void End()
	{
		bool alreadyDestroyed = this == null || base.gameObject == null;
		if (!alreadyDestroyed)
		{
			// Without particles, the whole object is destroyed at once. With particles, emission
			// stops and the simulation components are removed now, while Unity destroys the object
			// after the particle duration so existing particles fade out.
			bool hasNoParticle = this.particle == null;
			if (hasNoParticle)
			{
				Updater.DestroyFix(base.gameObject);
			}
			else
			{
				UnityEngine.Object.Destroy(base.gameObject, this.particle.main.duration);
				this.particle.Stop(true, ParticleSystemStopBehavior.StopEmitting);
				Updater.DestroyFix(this);
				Updater.DestroyFix(this.body);
				Updater.DestroyFix(this.hurtbox);
				Updater.DestroyFix(this.fixTrans);
			}
		}
	}

	public void AddScale(Fix scaleDiff)
	{
		Fix scale = this.body.Scale;
		this.body.Scale += scaleDiff;
		// Copies the root's local scale onto the first two children, so the object needs at least
		// two children.
		base.transform.GetChild(0).transform.localScale = base.transform.localScale;
		base.transform.GetChild(1).transform.localScale = base.transform.localScale;
	}

	private ParticleSystem particle;

	private FixTransform fixTrans;

	private BoplBody body;

	private DPhysicsCircle hurtbox;

	private int id;
}
