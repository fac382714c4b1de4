/*
 * Ties one end of a RopeBody to either a sticky platform, held by a position local to the
 * platform, or to any FixTransform, held by an offset that is scaled and rotated with it.
 * AttachToPlatform or AttachToNonPlatform must run before the first simulation step. After that,
 * each step applies a force to the attached body along the rope's last segment and may reel the
 * rope into a black hole. Each step also pins the rope's end segment to this object's position.
 * The rope detaches and this object is destroyed when the parent disappears or any checked segment
 * stretches past its limit. LateUpdateSim repeats the pinning after the other updates have moved
 * things.
 */
using BoplFixedMath;
using UnityEngine;

public class RopeAttachment : MonoUpdatable, IPlatformAttachable
{
	private FixTransform fixTrans;

	private bool isPlatformAttachment;

	[System.NonSerialized]
	public BlackHole blackHole;

	public Fix SurfaceOffset { get; set; }

	public Fix LocalPlatformPosition { get; set; }

	public Fix pullStr;

	public Fix platformPullStr;

	public Fix boulderPullStr;

	public Fix platformHeavinessScaling;

	/// <summary>
	/// Chosen at attach time: boulderPullStr for objects tagged "boulder", platformPullStr
	/// otherwise.
	/// </summary>
	private Fix effectivePlatformPullStr;

	private SpriteRenderer spriteRen;

	/// <summary>
	/// Compared against squared segment length, so it is a squared distance, not a length.
	/// </summary>
	public Fix stretchBeforeBreak;

	public Fix stretchBeforeBreak_platform;

	/// <summary>
	/// Counts the steps spent reeling toward a black hole and drives the reel-in schedule below.
	/// </summary>
	private int reelInFrame;

	private Vec2 prevVel;

	private BoplBody body;

	private StickyRoundedRectangle platform;

	private RopeBody ropeBody;

	[HideInInspector]
	public bool topAttachment;

	public Fix platformMass01;

	private FixTransform parentObject;

	/// <summary>
	/// Offset in the parent's own unrotated, unscaled frame; it is multiplied back by the parent's
	/// up, right and Scale each step.
	/// </summary>
	private Vec2 unscaledParentOffset;

	private Vec2 baseUp;

	public Fix nonPlatformMass;

	public FixTransform GetFixTrans()
	{
		return fixTrans;
	}

	public bool IsPlatformAttachment()
	{
		// A platform flag alone is not enough: the platform must also still exist and be active in
		// the hierarchy.
		if (isPlatformAttachment && platform != null && !platform.IsDestroyed && platform.gameObject.activeInHierarchy)
		{
			return true;
		}
		return false;
	}

	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		fixTrans = GetComponent<FixTransform>();
	}

	public override void Init()
	{
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
		// A missing or disabled rope leaves nothing to hold, so only this object is removed,
		// without calling Deattach.
		if (ropeBody == null || !ropeBody.enabled)
		{
			Updater.DestroyFix(base.gameObject);
			return;
		}
		if (isPlatformAttachment && (platform == null || platform.IsDestroyed || !platform.gameObject.activeInHierarchy))
		{
			Deattach();
			return;
		}
		if (!isPlatformAttachment && (parentObject == null || parentObject.IsDestroyed || !parentObject.gameObject.activeInHierarchy))
		{
			Deattach();
			return;
		}
		// The top end is segment 0 with neighbour 1; the bottom end is the last segment. With 10
		// segments, the bottom end is 9 and its neighbour is 8.
		int endIndex = (topAttachment ? 0 : (ropeBody.segmentCount - 1));
		int neighbourIndex = (topAttachment ? 1 : (ropeBody.segmentCount - 2));
		if (ropeBody != null && ropeBody.enabled && ropeBody.hookHasArrived && !ropeBody.hasBeenDettached && !GameTime.IsTimeStopped())
		{
			if (body != null)
			{
				// The force is the vector from the neighbouring segment to the end segment, times
				// the strength. With the end at (0,0), the neighbour at (0,2) and a strength of 3,
				// the force is (0,-6).
				Vec2 force = (ropeBody.segment[endIndex] - ropeBody.segment[neighbourIndex]) * ((!isPlatformAttachment) ? pullStr : effectivePlatformPullStr);
				body.AddForceAtPosition(force, fixTrans.position);
			}
			if (blackHole != null && !blackHole.IsDestroyed)
			{
				if (blackHole.GetMass() > Fix.Zero)
				{
					reelInFrame++;
					// Reels in on every 8th step for the first 60 steps, then on every 3rd step,
					// and on every step once fewer than 8 segments remain. When ReelInSegment(3)
					// returns false, both this point and the opposite rope end snap to the black
					// hole's centre.
					if (((reelInFrame > 60 && reelInFrame % 3 == 0) || (reelInFrame <= 60 && reelInFrame % 8 == 0) || ropeBody.segmentCount < 8) && !ropeBody.ReelInSegment(3))
					{
						fixTrans.position = blackHole.dCircle.position;
						int oppositeEndIndex = (topAttachment ? (ropeBody.segmentCount - 1) : 0);
						ropeBody.segment[oppositeEndIndex] = blackHole.dCircle.position;
					}
				}
				else
				{
					// A black hole with no mass left ends the attachment.
					blackHole = null;
					Deattach();
				}
			}
		}
		if (isPlatformAttachment)
		{
			ropeBody.SetTimeInAir(Fix.Zero, topAttachment);
			// The end's heaviness is platformHeavinessScaling times the body's mass. With a
			// scaling of 2 and an InverseMass of 0.5, the value is 4.
			ropeBody.SetMass01(platformMass01, topAttachment, platformHeavinessScaling / body.InverseMass);
			ropeBody.SetForce(Vec2.zero, topAttachment);
			RepositionOnParent();
			// Recomputed instead of reusing the earlier index, so it reflects segmentCount after
			// any reel-in above.
			endIndex = (topAttachment ? 0 : (ropeBody.segmentCount - 1));
			ropeBody.segment[endIndex] = fixTrans.position;
		}
		else
		{
			// Rebuilds the world point from the stored offset. With an offset of (1,0) and a
			// parent Scale of 2, the point lies two units along the parent's right.
			fixTrans.position = parentObject.position + parentObject.up * unscaledParentOffset.y * parentObject.Scale + parentObject.right * unscaledParentOffset.x * parentObject.Scale;
		}
		Fix maxSqrSegmentLength = (isPlatformAttachment ? stretchBeforeBreak_platform : stretchBeforeBreak);
		// Checks each pair (i, i+1) up to segmentCount-2, so the last pair is skipped. With 5
		// segments, the pairs checked are 0-1, 1-2 and 2-3. One overstretched pair detaches the
		// whole end.
		for (int i = 0; i < ropeBody.segmentCount - 2; i++)
		{
			if (Vec2.SqrMagnitude(ropeBody.segment[i] - ropeBody.segment[i + 1]) > maxSqrSegmentLength)
			{
				Deattach();
				break;
			}
		}
	}

	private void Deattach()
	{
		if (ropeBody != null)
		{
			// Resets the end to mass 0.5, a large time in air and zero force before detaching it.
			ropeBody.SetMass01((Fix)0.5, topAttachment, Fix.One);
			ropeBody.SetTimeInAir((Fix)100L, topAttachment);
			ropeBody.SetForce(Vec2.zero, topAttachment);
			ropeBody.Dettach(topAttachment);
		}
		Updater.DestroyFix(base.gameObject);
	}

	public override void LateUpdateSim(Fix SimDeltaTime)
	{
		if (isPlatformAttachment)
		{
			RepositionOnParent();
		}
		else
		{
			fixTrans.position = parentObject.position + parentObject.up * unscaledParentOffset.y * parentObject.Scale + parentObject.right * unscaledParentOffset.x * parentObject.Scale;
		}
		int endIndex = (topAttachment ? 0 : (ropeBody.segmentCount - 1));
		ropeBody.segment[endIndex] = fixTrans.position;
	}

	public RopeBody GetInitializedRopeBody()
	{
		return ropeBody;
	}

	public StickyRoundedRectangle GetPlatformParent()
	{
		return platform;
	}

	public void AttachToPlatform(Vec2 pos, StickyRoundedRectangle platform, RopeBody ropeBody, bool topAttachment)
	{
		if (platform.CompareTag("boulder"))
		{
			effectivePlatformPullStr = boulderPullStr;
		}
		else
		{
			effectivePlatformPullStr = platformPullStr;
		}
		// Stores the hit point in the platform's local coordinates, so that RepositionOnParent can
		// follow the platform as it moves.
		LocalPlatformPosition = platform.LocalPlayerPosFromPos(pos, Fix.Zero);
		this.platform = platform;
		this.ropeBody = ropeBody;
		this.topAttachment = topAttachment;
		body = platform.GetGroundBody();
		RepositionOnParent();
		prevVel = body.velocity;
		isPlatformAttachment = true;
	}

	public void AttachToNonPlatform(FixTransform parentObject, Vec2 unScaledOffset, RopeBody ropeBody, bool topAttachment)
	{
		// Non-platform ends use pullStr in UpdateSim. Their body is the parent's BoplBody, which
		// can be null; UpdateSim checks for that before applying force.
		effectivePlatformPullStr = platformPullStr;
		unscaledParentOffset = unScaledOffset;
		this.parentObject = parentObject;
		this.platform = null;
		this.ropeBody = ropeBody;
		this.topAttachment = topAttachment;
		isPlatformAttachment = false;
		baseUp = parentObject.up;
		body = parentObject.GetComponent<BoplBody>();
		ropeBody.SetTimeInAir(Fix.One, topAttachment);
		ropeBody.SetMass01(nonPlatformMass, topAttachment, parentObject.Scale);
		ropeBody.SetForce(Vec2.zero, topAttachment);
	}

	public void RepositionOnParent()
	{
		// Until the platform's ground body is initialized, the attachment keeps its last position.
		// Both the fixed-point transform and the Unity transform are set, so that drawing matches
		// the simulation.
		if (!(platform == null) && !platform.IsDestroyed && !(platform.GetGroundBody() == null) && platform.GetGroundBody().HasBeenInitialized)
		{
			Vec2 worldPosition = platform.PositionFromLocalPlayerPos(LocalPlatformPosition, Fix.Zero);
			fixTrans.position = worldPosition;
			base.transform.position = (Vector3)worldPosition;
		}
	}
}
