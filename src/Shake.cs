/*
 * Jitters an object each simulation step by a random offset within a circle of radius strength,
 * first removing the previous step's offset so offsets never pile up.
 */
using BoplFixedMath;
using UnityEngine;

public class Shake : MonoUpdatable
{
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
		if (GameTime.IsTimeStopped())
		{
			// While time is stopped, the last offset stays applied.
			return;
		}
		Vec2 vec = Updater.RandomInsideUnitCircle() * this.strength;
		this.fixTrans.position -= this.prevShake;
		this.fixTrans.position += vec;
		this.prevShake = vec;
	}

	public Fix strength = Fix.One;
	
	private FixTransform fixTrans;
	
	private Vec2 prevShake;
}
