using BoplFixedMath;
using UnityEngine;

/// <summary>
/// A spike standing on a platform. It joins the platform's body, so it moves and turns with it.
/// Its up points into the platform and its tip out along the surface normal, SurfaceOffset
/// above the surface.
/// </summary>
public class SpikeAttack : MonoUpdatable, IPlatformAttachable
{
	public Fix SurfaceOffset { get; private set; }

	public Fix LocalPlatformPosition { get; private set; }

	private StickyRoundedRectangle attachedGround;

	private DPhysicsBox hitbox;

	private FixTransform fixTrans;

	private Fix prevScale = Fix.One;

	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		hitbox = GetComponent<DPhysicsBox>();
		fixTrans = GetComponent<FixTransform>();
	}

	public override void Init()
	{
	}

	/// <summary>
	/// position may lie off the surface; the spike goes to the surface point it projects onto. The
	/// spike is the platform's child by then, so the platform's scale is cancelled in its start
	/// scale. Spike, the only caller, passes init true and init2 false.
	/// </summary>
	public void Initialize(Vec2 position, Fix surfaceOffset, StickyRoundedRectangle attachedGround, Fix scale, bool init, bool init2)
	{
		this.attachedGround = attachedGround;
		attachedGround.UpdateBounds();
		LocalPlatformPosition = attachedGround.LocalPlayerPosFromPos(position, Fix.Zero);
		Vec2 surfacePosition = attachedGround.PositionFromLocalPlayerPos(LocalPlatformPosition, Fix.Zero);
		fixTrans.position = surfacePosition;
		fixTrans.up = -attachedGround.currentNormal(surfacePosition);
		hitbox.ManualInit();
		fixTrans.startScale = new Vector3(fixTrans.startScale.x / attachedGround.transform.localScale.x, fixTrans.startScale.y / attachedGround.transform.localScale.y, 1f);
		Fix finalScale = Fix.Clamp(scale, hitbox.MinScale, hitbox.MaxScale);
		SurfaceOffset = surfaceOffset * finalScale;
		hitbox.Scale = finalScale;
		prevScale = finalScale;
		DetPhysics.Get().AddBoxToRR(gameObject.GetInstanceID(), attachedGround.gameObject.GetInstanceID());
		RepositionOnParent();
	}

	public override void UpdateSim(Fix simDeltaTime)
	{
		// A later scale change scales the offset by the same ratio.
		if (fixTrans.Scale != prevScale)
		{
			SurfaceOffset *= fixTrans.Scale / prevScale;
			prevScale = fixTrans.Scale;
		}
	}

	public void RepositionOnParent()
	{
		if (attachedGround == null || attachedGround.IsDestroyed)
		{
			return;
		}
		Vec2 worldPosition = attachedGround.PositionFromLocalPlayerPos(LocalPlatformPosition, Fix.Zero);
		if (hitbox != null && !hitbox.IsDestroyed)
		{
			worldPosition -= hitbox.up * SurfaceOffset;
			// Rotating by 2π minus the platform's rotation gives the offset in the platform body's
			// own frame.
			Vec2 inverseRotation = new Vec2(Fix.PiTimes2 - attachedGround.rr.rotation);
			Vec2 position = Vec2.ComplexMul(inverseRotation, worldPosition - attachedGround.rr.position);
			Vec2 childAdjustedOrientation = Vec2.ComplexMul(hitbox.right, inverseRotation);
			hitbox.SetRelativePositionOfChildBody(position, childAdjustedOrientation);
		}
	}
}
