/*
 * Places a beam's hitbox and visual from a start point, a direction, a distance and a width shaped
 * over time by a curve. Awake registers with Updater and caches sibling components. Initialize
 * must run before the first SetDimensions so the hitbox is set up and the effect is reset.
 */
using BoplFixedMath;
using UnityEngine;

public class BeamObject : MonoUpdatable
{
	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		this.fixTrans = base.GetComponent<FixTransform>();
		this.beamEffect = base.GetComponent<BeamEffect>();
		this.hitbox = base.GetComponent<DPhysicsBox>();
		this.explosion = base.GetComponent<Explosion>();
	}

	public void Initialize()
	{
		this.hitbox.ManualInit();
		this.beamEffect.Init();
	}

	public void SetDimensions(Vec2 basePos, BoplFixedMath.Fix width, Vec2 direction, BoplFixedMath.Fix distance, BoplFixedMath.Fix age, AnimationCurveFixed scaleAnim, int playerId, int beamId)
	{
		this.explosion.PlayerOwnerId = playerId;
		this.beamId = beamId;
		BoplFixedMath.Fix a = scaleAnim.Evaluate(age);
		// Width 2, baseWidth01 0.5 and curve value 1 give 1.
		width *= this.baseWidth01 * a;
		this.fixTrans.position = basePos;
		base.transform.localScale = new Vector3(base.transform.localScale.x, (float)width, 1f);
		// Shifting by half the distance plus extraLength centres the box along the beam. The same
		// x value is passed to SetExtents.
		this.fixTrans.offset = new Vec2(distance * (BoplFixedMath.Fix)0.5 + this.extraLength, BoplFixedMath.Fix.Zero);
		this.hitbox.SetExtents(new Vec2(distance * (BoplFixedMath.Fix)0.5 + this.extraLength, width));
		this.hitbox.right = Vec2.NormalizedSafe(direction);
		// The drawn beam is shorter than the hit distance by visualOffset.
		this.beamEffect.beamLength = (float)distance - this.visualOffset;
		// The changes above go to the physics positions only through this call.
		this.hitbox.UpdatePhysicsPositions();
	}

	public override void Init()
	{
	}

	public override void UpdateSim(BoplFixedMath.Fix SimDeltaTime)
	{
	}

	[HideInInspector]
	public BeamEffect beamEffect;

	private DPhysicsBox hitbox;

	private FixTransform fixTrans;

	private Explosion explosion;

	public BoplFixedMath.Fix baseWidth01;

	public float visualOffset;

	public BoplFixedMath.Fix timeBeforeDisabled;

	private BoplFixedMath.Fix timeSinceDisabled;

	public BoplFixedMath.Fix extraLength;

	[HideInInspector]
	public int beamId;
}
