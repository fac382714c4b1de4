/*
 * Keeps a boulder held in place until a simulation step passes without Hold being called. It then
 * turns on gravity and sets the drop bounciness once.
 */
using System;
using UnityEngine;

public class Boulder : MonoUpdatable
{
	public override void Init()
	{
	}

	public override void UpdateSim(BoplFixedMath.Fix SimDeltaTime)
	{
		// shouldDrop is set back to true after every check, so one step without Hold drops the
		// boulder. Dropping also waits until the hitbox has been initialised.
		if (!this.isDropped && this.shouldDrop && this.hitbox.initHasBeenCalled)
		{
			this.Drop();
			this.isDropped = true;
		}
		this.shouldDrop = true;
	}

	public void Hold()
	{
		this.shouldDrop = false;
	}

	public bool HasBeenDropped()
	{
		return this.isDropped;
	}

	public void Drop()
	{
		if (this.hitbox == null || this.hitbox.IsDestroyed || !this.hitbox.initHasBeenCalled)
		{
			return;
		}
		this.hitbox.SetGravityScale(BoplFixedMath.Fix.One);
		this.hitbox.SetBounciness(this.bouncinessWhenDropped01);
	}

	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		this.shouldDrop = false;
		this.body = base.GetComponent<BoplBody>();
	}

	public BoplFixedMath.Fix bouncinessWhenDropped01 = BoplFixedMath.Fix.One;

	private bool isDropped;

	private bool shouldDrop;

	public DPhysicsRoundedRect hitbox;

	[NonSerialized]
	public BoplBody body;
}
