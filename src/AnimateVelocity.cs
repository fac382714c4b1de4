/*
 * Pulls a physics body toward a home position with a spring-damper impulse on each simulation
 * step, and steers its angular velocity toward a home rotation along the shortest way round. Init
 * calls Initialize once to capture the body's starting pose. ActivateRotationMode spins the home
 * rotation along a curve for a while. Sudden death, picked up from GameSessionHandler, locks the
 * HomePosition setter and drags the home downward ever faster. The home position is clamped to
 * ±2500 on both axes at the end of every step.
 */
using UnityEngine;
using BoplFixedMath;

public class AnimateVelocity : MonoUpdatable
{
    private Vec2 homePosition = new Vec2();
    public bool HomeIsMovable = true;
    public bool interpolateRotationHome = true;

    private BoplFixedMath.Fix spinTime = (Fix)100000;

    public Fix rotationSpeed = (Fix)10;
    public Fix rotationMu = (Fix)0.06666667f;
    public Fix speed = (Fix)10;
    public Fix mu = (Fix)3;
    public Vec2 HomePosition
    {
        get
        {
            return homePosition;
        }
        // Writes are dropped silently while HomeIsMovable is false, which happens during sudden
        // death; the private field can still change internally.
        set
        {
            if(HomeIsMovable)
            {
                homePosition = value;
            }
        }
    }

    public Fix suddenDeathSpeed = (Fix)1;
    public Fix MaxRandomSuddenDeathDelay = (Fix)1;

    public Fix SuddenDeathAcceleration = (Fix)0.1f;

    public bool isInRotationMode()
    {
        return inRotationMode;
    }

    private Fix randomSuddenDeathDelay = Fix.Zero;

    private BoplBody body;
    private bool initialized = false;

    private Fix SuddenDeathTimeStamp;
    private bool inRotationMode = false;
    private Fix rotationModeSpeed = (Fix)360;
    public Fix rotationResistence = (Fix)1;
    private AnimationCurveFixed spinCurve;

    public bool inSuddenDeath = false;

    public override void Init()
    {
        if (!initialized)
        {
            Initialize(body.position, body.rotation);
        }
        
    }

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        body = GetComponent<BoplBody>();
    }

    public Fix homeRotation = Fix.Zero;

    public void Initialize(Vec2 homePosition, Fix homeRotation)
    {
        this.homePosition = homePosition;
        // Wraps the angle into [0, 2π); adding 2π before the second modulo lifts negative
        // remainders, so -π/2 becomes 3π/2.
        this.homeRotation = ((homeRotation % Fix.PiTimes2) + Fix.PiTimes2) % Fix.PiTimes2;
        initialized = true;
        isBeingControlled = false;
        inSuddenDeath = false;
    }

    public void ActivateRotationMode(Fix speedMultiplier, AnimationCurveFixed spinCurve)
    {
        // Rotation mode cannot start while the home is locked, for example during sudden death.
        if (!HomeIsMovable)
        {
            return;
        }
        inRotationMode = true;
        rotationModeSpeed = speedMultiplier;
        spinTime = Fix.Zero;
        this.spinCurve = spinCurve;
    }

    public void ActivateSuddenDeath(bool activate, Fix SuddenDeathTimeStamp)
    {
        // Turning sudden death off makes the home movable again, even if HomeIsMovable was false
        // before.
        HomeIsMovable = !activate;
        inSuddenDeath = activate;

        if (activate)
        {
            this.SuddenDeathTimeStamp = SuddenDeathTimeStamp;
            // Each object gets its own random delay, so objects do not all start down the sudden
            // death curve at the same moment.
            randomSuddenDeathDelay = Updater.RandomFix(Fix.Zero, MaxRandomSuddenDeathDelay);
        }
    }

    public AnimationCurveFixed suddenDeathYSpeed;

    public bool isBeingControlled;

    private bool actAsFloatingPlatformThisFrame = false;
    /// <summary>
    /// The flag is cleared at the end of UpdateSim, so it affects only the next simulation step.
    /// </summary>
    public void ActAsFloatingPlatformForAFrame()
    {
        actAsFloatingPlatformThisFrame = true;
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        // Every instance polls the global flag, so objects join sudden death on their first step
        // after it begins, using the shared timestamp.
        if(!inSuddenDeath && GameSessionHandler.SuddenDeathInProgress)
        {
            ActivateSuddenDeath(true, GameSessionHandler.SuddenDeathTimeStamp);
        }

        simDeltaTime *= GameTime.PlayerTimeScale;

        if (inSuddenDeath)
        {
            var timeSinceSD = Updater.SimTimeSinceLevelLoaded - SuddenDeathTimeStamp;
            // The exponent grows by one every 1/SuddenDeathAcceleration seconds and is capped at
            // 5. With 0.1 and 25 s elapsed, a = 2 and 2 << 2 gives a factor of 8; the factor never
            // goes above 64.
            int a = Mathf.Min((int)(timeSinceSD * SuddenDeathAcceleration), 5);
            Fix maxspeed = suddenDeathSpeed * (Fix)(long)(2 << a);
            homePosition += Vec2.down * suddenDeathYSpeed.Evaluate(timeSinceSD - randomSuddenDeathDelay) * maxspeed * simDeltaTime;

            //reactivate objects in the air that lost gravity but didnt bounce of the spine
            if (speed <= Fix.Zero && body.gravityScale == Fix.Zero)
            {
                body.gravityScale = Fix.One;

                var round = body.GetComponent<DPhysicsRoundedRect>();
                round?.SetGravityScale(Fix.One);
            }
        }

        //get pos
        var dir = HomePosition - body.position;
        Debug.DrawLine((Vector2)HomePosition, (Vector2)body.position, Color.black);
        // Spring toward home plus damping of the current velocity; speed is the stiffness and mu
        // is the damping.
        var acc = speed * dir - mu * body.velocity;

        if (actAsFloatingPlatformThisFrame)
        {
            // Only the damping is kept, and the home moves to the body, so the body does not
            // spring back to where it was.
            acc = -mu * body.velocity;
            homePosition = body.position;
        }

        // Dividing by InverseMass multiplies the acceleration by the mass, which turns
        // acceleration times dt into an impulse.
        body.AddForce((acc * simDeltaTime) / body.InverseMass, ForceMode2D.Impulse);

        //rotation logic

        Fix wantedRotation = homeRotation;

        if (inRotationMode)
        {
            Fix speed = rotationModeSpeed * spinCurve.Evaluate(spinTime);
            homeRotation += GameTime.PlayerTimeScale * simDeltaTime * speed / rotationResistence;

            homeRotation = ((homeRotation % Fix.PiTimes2) + Fix.PiTimes2) % Fix.PiTimes2;

            spinTime += GameTime.PlayerTimeScale * simDeltaTime;
            // Rotation mode ends once spinTime passes the curve's last key time; the curve needs
            // at least one key.
            if(spinTime >= spinCurve.keys[spinCurve.keys.Length - 1].time)
            {
                inRotationMode = false;
            }
        }

        if (interpolateRotationHome)
        {
            Fix bodyRot = body.PhysicsBody().orientation;
            Fix deltaRot = wantedRotation - bodyRot;
            // Takes the short way round: wanted 0.1 and body 6.0 give -5.9, which becomes +(2π -
            // 5.9) ≈ 0.38.
            if (Fix.Abs(deltaRot) > Fix.Pi)
            {
                deltaRot = -(Fix)Fix.Sign(deltaRot) * (Fix.PiTimes2 - Fix.Abs(deltaRot));
            }

            Fix torque = body.angularVelocity + deltaRot * rotationSpeed * simDeltaTime;
            // The proportional term is added to the current spin, then the whole spin is damped by
            // (1 - rotationMu); the default keeps about 93% per step.
            Fix deltaRotSpeed = torque * ((Fix.One - rotationMu));

            body.angularVelocity = deltaRotSpeed;
        }

        
        if(HomePosition.x > 2500)
        {
            homePosition.x = (Fix)2500;
        }
        else if(HomePosition.x < -2500)
        {
            homePosition.x = -(Fix)2500;
        }

        if (homePosition.y > 2500)
        {
            homePosition.y = (Fix)2500;
        }
        else if (homePosition.y < -2500)
        {
            homePosition.y = -(Fix)2500;
        }

        actAsFloatingPlatformThisFrame = false;

        Debug.DrawLine(transform.position, transform.position + (Vector3)body.PhysicsBody().force * 0.05f, Color.green, 0.02f);
        Debug.DrawLine(transform.position, transform.position + (Vector3)body.velocity * 3, Color.magenta, 0.02f);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawSphere((Vector2)HomePosition, 1);
        Gizmos.color = Color.black;
    }
}
