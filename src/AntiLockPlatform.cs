/*
 * Once DelaySeconds of simulation time have passed, and outside sudden death or stopped time,
 * pushes the body toward successive points of a closed OrbitPath with a force of constant size.
 * The AnimateVelocity home position follows the body each tick. When the body moves beyond the
 * current target along the direction it came from, the target advances, wrapping back to the first
 * point.
 */
using UnityEngine;
using BoplFixedMath;

public class AntiLockPlatform : MonoUpdatable
{
    public Fix OrbitForce = (Fix)100;
	public Fix DelaySeconds = (Fix)30;
	AnimateVelocity animVel;
	BoplBody body;
	StickyRoundedRectangle srr;
	public Vec2[] OrbitPath;
	
	int currentTarget = 0;
	public override void Init()
	{
		currentTarget = 0;
	}

    void Awake()
    {
		Updater.RegisterUpdatable(this);
        animVel = GetComponent<AnimateVelocity>();
        body = GetComponent<BoplBody>();
        srr = GetComponent<StickyRoundedRectangle>();
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
		// The currentTarget bound also makes an empty OrbitPath return here.
		if (GameTime.IsTimeStopped() || Updater.SimTimeSinceLevelLoaded < DelaySeconds || GameSessionHandler.SuddenDeathInProgress || currentTarget >= OrbitPath.Length)
		{
			return;
		}
        Vec2 toPoint = OrbitPath[currentTarget] - body.position;

        body.AddForce(Vec2.NormalizedSafe(toPoint) * OrbitForce);
		animVel.HomePosition = body.position;

        if(HasPassedCurrentTarget())
        {
            currentTarget = (currentTarget+1)%(OrbitPath.Length);
        }
    }

    bool HasPassedCurrentTarget()
    {
        Vec2 target = OrbitPath[currentTarget];
        // Adding Length before the modulo gives target 0 the last point as its predecessor.
        Vec2 beforeTarget = OrbitPath[(currentTarget-1 + OrbitPath.Length)%OrbitPath.Length];
        Vec2 a = target - beforeTarget;
        Vec2 b = body.position - target;

        // Example: with predecessor (0,0) and target (10,0), a body at (11,3) gives dot 10 > 0 and
        // advances, while a body at (9,5) gives -10 and keeps the target.
        return Vec2.Dot(a,b) > 0;
    }

    void OnDrawGizmos()
    {
        if(OrbitPath.Length < 1)
        {
            return;
        }
        Gizmos.DrawSphere(OrbitPath[0], 1f); //Size = 1 for better visibility
        for(int i = 1; i < OrbitPath.Length; i++)
        {
            Gizmos.DrawLine(OrbitPath[i], OrbitPath[i-1]);
            Gizmos.DrawSphere(OrbitPath[i], 0.5f);
        }
        Gizmos.DrawLine(OrbitPath[OrbitPath.Length-1], OrbitPath[0]);

        // Outlines the blast zone from its side and top limits down to the water height.
        Vector3 topLeft = new Vec2(SceneBounds.BlastZone_XMin, SceneBounds.BlastZone_YMax);
        Vector3 topRight = new Vec2(SceneBounds.BlastZone_XMax, SceneBounds.BlastZone_YMax);
        Vector3 bottomLeft = new Vec2(SceneBounds.BlastZone_XMin, SceneBounds.WaterHeight);
        Vector3 bottomRight = new Vec2(SceneBounds.BlastZone_XMax, SceneBounds.WaterHeight);

        Gizmos.DrawLine(topLeft, bottomLeft);
        Gizmos.DrawLine(bottomLeft, bottomRight);
        Gizmos.DrawLine(bottomRight, topRight);
        Gizmos.DrawLine(topRight, topLeft);
    }
}
