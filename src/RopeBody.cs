using BoplFixedMath;
using UnityEngine;

/// <summary>
/// One rope of Verlet particles, simulated by DetPhysics. The start is segment[0], the end is
/// segment[segmentCount - 1]; each end has its own force, mass share and time in air.
/// </summary>
public class RopeBody
{
	public Vec2[] segment;
	public Vec2[] segmentPrev;
	public int segmentCount;
	public Fix segmentSeparation;

	public bool enabled;
	public bool disabledThisFrame;
	public bool hasBeenDettached;
	public int indexInArray;
	public uint number;
	public int ownerId;

	// Below zero until the hook arrives.
	public Fix timeSinceHookArrived;

	public Vec2 force_start;
	public Vec2 force_end;
	public Fix mass_start;
	public Fix mass_end;
	public Fix timeInAir_start;
	public Fix timeInAir_end;

	public int[] collidingRoundedRects;
	public int nrOfCollidingRects;

	public Vector3 transformPos;
	public RopeMesh ropeMesh;

	public RopeBody(int indexInArray, int maxSegments, int maxCollidingRects)
	{
		this.indexInArray = indexInArray;
		segment = new Vec2[maxSegments];
		segmentPrev = new Vec2[maxSegments];
		collidingRoundedRects = new int[maxCollidingRects];
		ropeMesh = new RopeMesh(maxSegments);
	}

	public bool hookHasArrived
	{
		get { return timeSinceHookArrived >= Fix.Zero; }
	}

	public void SetForce(Vec2 force, bool start)
	{
		if (start)
		{
			force_start = force;
		}
		else
		{
			force_end = force;
		}
	}

	/// <summary>
	/// The end's share of each end-link correction: 1 pins the end, 0 lets it follow the rope.
	/// Heavier ends pass a larger scaling.
	/// </summary>
	public void SetMass01(Fix mass01, bool start, Fix scaling)
	{
		Fix mass = Fix.Clamp01(mass01 * scaling);
		if (start)
		{
			mass_start = mass;
		}
		else
		{
			mass_end = mass;
		}
	}

	public void SetTimeInAir(Fix timeInAir, bool start)
	{
		if (start)
		{
			timeInAir_start = timeInAir;
		}
		else
		{
			timeInAir_end = timeInAir;
		}
	}

	public void Dettach(bool start)
	{
		hasBeenDettached = true;
	}

	/// <summary>
	/// Inserts a link at pos just before the end point. Fails when the rope is full or pos is
	/// inside terrain.
	/// </summary>
	public bool SpawnAdditionalSegment(Vec2 pos)
	{
		if (segmentCount >= segment.Length)
		{
			return false;
		}
		PhysicsBodyList<RoundedRect> roundedRects = DetPhysics.Get().roundedRects;
		for (int i = 0; i < roundedRects.Length; i++)
		{
			int layer = roundedRects.colliders[i].layer;
			if ((layer == DetPhysics.wallLayer || layer == DetPhysics.terrainLayer || layer == DetPhysics.lethalterrainLayer)
				&& DetPhysics.IsActive(roundedRects.physicsParents[i]) && roundedRects.colliders[i].OverlapPoint(pos))
			{
				return false;
			}
		}
		segment[segmentCount] = segment[segmentCount - 1];
		segmentPrev[segmentCount] = segmentPrev[segmentCount - 1];
		segment[segmentCount - 1] = pos;
		segmentPrev[segmentCount - 1] = pos;
		segmentCount++;
		return true;
	}

	/// <summary>
	/// Removes the link just before the end point, unless only minSegments are left.
	/// </summary>
	public bool ReelInSegment(int minSegments)
	{
		if (segmentCount <= minSegments)
		{
			return false;
		}
		segment[segmentCount - 2] = segment[segmentCount - 1];
		segmentPrev[segmentCount - 2] = segmentPrev[segmentCount - 1];
		segmentCount--;
		return true;
	}
}
