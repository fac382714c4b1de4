/*
 * Moves a platform in an orbit around centerPoint. After DelaySeconds, and outside time stops or
 * sudden death, each step splits the velocity into tangential and radial parts. It eases the
 * tangential part toward orbitSpeed, springs the radial part toward targetRadius, and moves the
 * position around the circle. The home position of AnimateVelocity then follows the body, so that
 * spring does not pull against the orbit. In the editor, the gizmo replays the same field from the
 * start velocity to preview the path.
 */
using UnityEngine;
using BoplFixedMath;

public class VectorFieldPlatform : MonoUpdatable
{
    public Fix DelaySeconds = Fix.Zero;

    public Fix orbitSpeed = (Fix)100;
    public Fix expandSpeed = (Fix)100;

    public Fix normalSpeedFriction = (Fix)1;

    public Fix DeadZoneDist = (Fix)1;

    public Fix OrbitAccelerationMulitplier = Fix.One;

    public Fix targetRadius = (Fix)5;
    
    public Fix ovalness01 = (Fix)1;

    public int gizmoOrbitIterations = 10;

    


    private AnimateVelocity animVel;
    private BoplBody body;
    private StickyRoundedRectangle srr;

    public Vec2 centerPoint;

    private bool hasStarted = false;

    public override void Init() { }

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        animVel = GetComponent<AnimateVelocity>();
        body = GetComponent<BoplBody>();
        srr = GetComponent<StickyRoundedRectangle>();
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        // During sudden death the orbit stops, and AnimateVelocity's sudden-death drift takes
        // over.
        if(GameTime.IsTimeStopped() || Updater.SimTimeSinceLevelLoaded < DelaySeconds || GameSessionHandler.SuddenDeathInProgress)
        {
            return;
        }

        if (!hasStarted)
        {
            hasStarted = true;

            Vec2.NormalizedSafe(centerPoint - body.position);
        }
        body.position += VectorField(body.position, body.velocity, out var newVel);

        body.velocity = newVel;
        animVel.HomePosition = body.position;
    }

    private Vec2 VectorField(Vec2 p1, Vec2 vel, out Vec2 newVel)
    {
        Fix simDelta = GameTime.FixedTimeStep * GameTime.PlayerTimeScale;
        var centerToPos = p1 - centerPoint;
        var centerToPosNormalized = Vec2.NormalizedSafe(centerToPos);
        var rightPointing = Vec2.MulByNegI(centerToPosNormalized);

        var velRightSpeed = Vec2.Dot(rightPointing, vel);
        var velExpandSpeed = Vec2.Dot(centerToPosNormalized, vel);

        //push back in
        var dirToSquareCorner = centerPoint + centerToPosNormalized * targetRadius - p1;
        // This is the signed radial gap to the target radius, positive while inside. With the
        // centre at the origin, p = (3,0) and radius 5, it is 2, so radial speed gains 2 ·
        // simDelta · expandSpeed.
        Fix dest = Vec2.Dot(centerToPosNormalized, dirToSquareCorner);
        velExpandSpeed = velExpandSpeed + dest * simDelta * expandSpeed;

        // DeadZoneDist is compared with a squared distance, so it acts as a squared radius, which
        // is why the gizmo takes its square root. Inside the dead zone, the velocity is only
        // rebuilt and the position does not move.
        if (Vec2.SqrMagnitude(centerToPos) < DeadZoneDist)
        {
            newVel = centerToPosNormalized * velExpandSpeed + rightPointing * velRightSpeed;
            return Vec2.zero;
        }

        // Each step, the tangential speed moves a fraction simDelta · OrbitAccelerationMulitplier
        // of the way to orbitSpeed.
        velRightSpeed = Fix.Lerp(velRightSpeed, orbitSpeed, simDelta * OrbitAccelerationMulitplier);

        //subtrack until under orbit speed
        Fix vel_sub = Fix.Zero;
        // Any tangential speed beyond orbitSpeed, or all of it when it runs against orbitSpeed's
        // sign, goes into vel_sub. It is left out of the orbit step and added back later along the
        // old tangent. For example, 120 against 100 leaves 100 and sets vel_sub to 20.
        if (Fix.Sign(velRightSpeed) == Fix.Sign(orbitSpeed))
        {
            if (Fix.Abs(velRightSpeed) >= Fix.Abs(orbitSpeed))
            {
                vel_sub = velRightSpeed - orbitSpeed;
                velRightSpeed -= vel_sub;
            }
            else
            {
                vel_sub = Fix.Zero;
            }
        }
        else
        {
            vel_sub = velRightSpeed;
            velRightSpeed = Fix.Zero;

        }


        Vec2 orbitOffset = rightPointing * velRightSpeed * simDelta;

        

        // The position is stepped along the tangent, then its direction is taken and rescaled to
        // the old radius, so the orbit step itself keeps the distance from the centre.
        var raPrimeNormalized = Vec2.NormalizedSafe(p1 + orbitOffset - centerPoint);
        var pPrimeRot = Vec2.MulByNegI(raPrimeNormalized);
        var norm = Vec2.Magnitude(centerToPos);
        var p1Prime = raPrimeNormalized * norm;

        newVel = pPrimeRot * velRightSpeed;


        // The returned displacement runs from the current offset to the rotated point, less one
        // fixed step of the new tangential velocity.
        var newPos = p1Prime - newVel * GameTime.FixedTimeStep - centerToPos;
        // The radial speed, scaled by normalSpeedFriction, and the removed excess tangential speed
        // are put back into the velocity.
        newVel = newVel + (raPrimeNormalized * velExpandSpeed * normalSpeedFriction + vel_sub * rightPointing);

        return newPos;
    }

    /// <summary>
    /// Only the damping term of AnimateVelocity is mirrored, because the real home tracks the body
    /// and its spring term stays near zero.
    /// </summary>
    Vec2 GetAnimVelAccel(Vec2 prevPos, Vec2 pos, Vec2 vel)
    {
        return -animVel.mu * vel;
    }


    private void OnDrawGizmosSelected()
    {
        if (animVel == null)
        {
            animVel = GetComponent<AnimateVelocity>();
        }
        if (body == null)
        {
            body = GetComponent<BoplBody>();
        }
        Gizmos.DrawWireSphere((Vector3)centerPoint, Mathf.Sqrt((float)DeadZoneDist));
        Gizmos.DrawWireSphere((Vector3)centerPoint, (float)targetRadius);
        Vec2 p1 = (Vec2)(transform.position);
        var p1CenterNorm = Vec2.NormalizedSafe(p1 - centerPoint);
        Vec2 p2 = p1 + body.StartVelocity;
        var vel = body.StartVelocity;
        var airfriction = body.airFriction01;
        Gizmos.DrawLine((Vector3)p1, (Vector3)p2);


        Vec2 p1Prime = p1;

        // Each iteration mirrors one simulation step: field displacement, damping, air friction,
        // then a velocity step. It draws each segment from the start of the step to its end.
        for (int i = 0; i < gizmoOrbitIterations; i++)
        {
            p1Prime = p1;
            Vec2 velToAdd = VectorField(p1, vel, out var velNew);
            var animForceAdd = GetAnimVelAccel(p1Prime, p1, vel);

            p1 += velToAdd;
            vel = velNew;
            vel += animForceAdd * (Fix)GameTime.FixedTimeStep;


            //apply friction
            vel *= airfriction;

            Vec2 p2prime = p1 + vel * GameTime.FixedTimeStep;
            Gizmos.DrawLine((Vector3)p1Prime, (Vector3)p2prime);
            p1 = p2prime;
        }
    }
}
