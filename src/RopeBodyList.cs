using BoplFixedMath;

/// <summary>
/// Fixed pool of ropes. A rope disabled this frame is not handed out again until the next one.
/// </summary>
public class RopeBodyList
{
	public RopeBody[] ropeBodies;

	public RopeBodyList()
	{
		ropeBodies = new RopeBody[64];
		for (int i = 0; i < ropeBodies.Length; i++)
		{
			ropeBodies[i] = new RopeBody(i, 128, 32);
		}
	}

	public RopeBody AddRope(int nrOfSegments)
	{
		for (int i = 0; i < ropeBodies.Length; i++)
		{
			if (!ropeBodies[i].enabled && !ropeBodies[i].disabledThisFrame)
			{
				RopeBody body = ropeBodies[i];
				body.segmentCount = nrOfSegments;
				body.enabled = true;
				body.hasBeenDettached = false;
				body.timeSinceHookArrived = -Fix.One;
				body.force_start = Vec2.zero;
				body.force_end = Vec2.zero;
				body.timeInAir_start = Fix.Zero;
				body.timeInAir_end = Fix.Zero;
				body.nrOfCollidingRects = 0;
				return body;
			}
		}
		return null;
	}

	public void Dispose()
	{
		for (int i = 0; i < ropeBodies.Length; i++)
		{
			UnityEngine.Object.Destroy(ropeBodies[i].ropeMesh.mesh);
		}
	}
}
