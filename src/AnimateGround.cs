/*
 * Moves a ground object along the polyline PathKeys by writing a point into the attached
 * AnimateVelocity's HomePosition on each simulation tick. Awake registers it with Updater, and
 * Init restarts the frame count. UpdateSim turns that count into scaled seconds minus DelaySeconds
 * and reads PositionCurve at that time as a fraction of the whole path length. It then finds the
 * segment that fraction lands in. Reverse flips the key order in place and restarts the count, so
 * the motion replays from the far end.
 */
using UnityEngine;
using BoplFixedMath;

[RequireComponent(typeof(AnimateVelocity))]
public class AnimateGround : MonoUpdatable
{
    public Vec2[] PathKeys;
    public AnimationCurveFixed PositionCurve;
    public Fix DelaySeconds;
    AnimateVelocity animateVelocity;

    int framesSinceActivation;
	void Awake()
	{
		Updater.RegisterUpdatable(this);
		animateVelocity = GetComponent<AnimateVelocity>();
	}
	public override void Init()
	{
		framesSinceActivation = 0;
	}

	public void Reverse()
	{
		framesSinceActivation = 0;
		for (int i = 0; i < PathKeys.Length / 2; i++)
		{
			Vec2 temp = PathKeys[i];
			PathKeys[i] = PathKeys[PathKeys.Length - i - 1];
			PathKeys[PathKeys.Length - i - 1] = temp;
		}
	}
    public override void UpdateSim(Fix simDeltaTime)
	{
        if (PathKeys == null || PositionCurve == null)
		{
			return;
		}
		Vec2 newPosition = animateVelocity.HomePosition;

		// Elapsed time is rebuilt from the frame count rather than accumulated. For example, frame
		// 60 at a simDeltaTime of 1/60, time scale 1 and a 0.5 s delay evaluates the curve at 0.5.
		Fix time = PositionCurve.Evaluate(((Fix)framesSinceActivation) * simDeltaTime * GameTime.PlayerTimeScale - DelaySeconds);
		framesSinceActivation++;
		Fix pathLength = 0;
		if (PathKeys.Length < 2)
		{
			pathLength = 0;
		}
		else
		{
			Vec2 lastPoint = PathKeys[0];
			for (int i = 1; i < PathKeys.Length; i++)
			{
				Vec2 newPoint = PathKeys[i];
				pathLength += Vec2.Magnitude(newPoint - lastPoint);
				lastPoint = newPoint;
			}
		}
		// Example: keys (0,0),(3,0),(3,4) give length 7. A curve value of 0.5 gives progress 3.5,
		// which passes the first segment's cumulative 3 and stops in the second with inChunk01 =
		// (3.5-3)/4 = 0.125, placing the point at (3,0.5).
		Fix pathProgress = time * pathLength;
		int pathChunk = 0;
		Fix inChunk01 = Fix.Zero; //innerChunk01progress
		Fix pathSegmentLength = Fix.Zero;
		if (PathKeys.Length < 2)
		{
			pathChunk = 0;
			inChunk01 = time;
		}
		else
		{
			Vec2 lastPoint = PathKeys[0];
			for (int i = 1; i < PathKeys.Length; i++)
			{
				Vec2 newPoint = PathKeys[i];
				Fix segmentLength = Vec2.Magnitude(newPoint - lastPoint);
				Fix lastPathSegmentLength = pathSegmentLength;
				pathSegmentLength += segmentLength;
				if(pathSegmentLength >= pathProgress)
				{
					pathChunk = i - 1;
					if(segmentLength == (Fix)0)
					{
						// Keeps the division below from hitting zero when two keys coincide.
						segmentLength = (Fix)0.0001f;
					}
					inChunk01 = (pathProgress - lastPathSegmentLength) / segmentLength;

					break;
				}
				lastPoint = newPoint;
			}
		}
		Vec2 pathChunkStart = PathKeys[pathChunk];
		// With a single key the clamp makes start and end the same key, so the position stays on
		// it.
		Vec2 pathChunkEnd = PathKeys[Mathf.Clamp(pathChunk+1, 0, PathKeys.Length - 1)];
		newPosition = pathChunkStart + (pathChunkEnd - pathChunkStart)*inChunk01;
		animateVelocity.HomePosition = newPosition;
	}
    void OnDrawGizmosSelected()
    {
        if (PathKeys == null)
        {
            return;
        }
        float radius = 0.5f;
        if (PathKeys.Length < 2)
        {
            for (int i = 0; i < PathKeys.Length; i++)
            {
                Gizmos.DrawSphere(PathKeys[i], radius);
            }
        }
        else
        {
            Vector2 lastPoint = PathKeys[0];
            Gizmos.DrawSphere(lastPoint, radius);
            for (int i = 1; i < PathKeys.Length; i++)
            {
                Vector2 newPoint = PathKeys[i];
                Gizmos.DrawLine(lastPoint, newPoint);
                Gizmos.DrawSphere(newPoint, radius);
                lastPoint = newPoint;
            }
        }
		if(animateVelocity != null)
		{
			Gizmos.DrawSphere(animateVelocity.HomePosition, radius);
		}
    }
}
