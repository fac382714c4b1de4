/*
 * Drives a thruster stuck to a StickyRoundedRectangle platform. RocketEngineInit must run first:
 * it caches the platform's BoplBody and AnimateVelocity, sizes and places the engine, registers
 * its box with DetPhysics and starts the "start" animation. When that animation finishes it calls
 * StartEngine, which switches the engine on. While on, each UpdateSim ignites smoke touching the
 * flame and pushes the platform body at the engine's anchor with a force from ForceAnim. That
 * continues until the curve's last key time passes or the anchor drops below the water; then the
 * "end" animation plays and calls TurnOff. RepositionOnParent recomputes the hitbox pose relative
 * to the platform.
 */
using UnityEngine;
using BoplFixedMath;
using TMPro;

public class RocketEngine : MonoUpdatable, IPlatformAttachable
{
    AnimateVelocity groundVel;
    BoplBody groundBody;
    SpriteAnimator childAnimation;

    ParticleSystem particleSmoke;

    bool isEngineOn;

    /// <summary>
    /// Shared by every engine and sized one, so each cast hands back at most one smoke object to
    /// ignite per engine tick.
    /// </summary>
    static PhysicsParent[] scanForSmokeBuffer = new PhysicsParent[1];

    StickyRoundedRectangle srr;

    DPhysicsBox hitbox;
    FixTransform fixTrans;

    public AnimationData FireData;
    public AnimationCurveFixed ForceAnim;

    //local
    public Vec2 offset;
    /// <summary>
    /// With offset, defines the flame circle; both are multiplied by fixTrans.Scale in
    /// BlowUpSmokeTouchingTheFire but used unscaled by the editor gizmo.
    /// </summary>
    public Fix radius;

    public LayerMask smokeOnlyLayerMask;

    [HideInInspector]
    public int ownerId;
    Fix timeSinceEngineStarted;
    bool inStoppingAnimation;
    /// <summary>
    /// Scale seen at the last UpdateSim, so a later scale change can rescale SurfaceOffset by the
    /// ratio.
    /// </summary>
    Fix prevScale = Fix.One;

    //the distance from the player limb position, distance along normal
    public Fix SurfaceOffset { get; private set; }
    public Fix LocalPlatformPosition { get; private set; }

    public override void Init()
    {

    }

    public bool IsEngineOn()
    {
        return isEngineOn;
    }

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position + transform.up * (float)offset.y + transform.right * (float)offset.x, (float)radius);
    }

    void BlowUpSmokeTouchingTheFire()
    {
        // Offset is applied along the engine's own up and right axes and scaled, so the flame
        // turns and grows with the engine.
        Vec2 fireCenter = fixTrans.position + fixTrans.up * (offset.y * fixTrans.Scale) + fixTrans.right * (offset.x * fixTrans.Scale);

        if (DetPhysics.Get().circleCastCircles(fireCenter, radius * fixTrans.Scale, smokeOnlyLayerMask, ref scanForSmokeBuffer) > 0)
        {
            if (scanForSmokeBuffer[0].fixTrans != null && !scanForSmokeBuffer[0].fixTrans.IsDestroyed)
            {
                // Only hits carrying FlammableSmoke react; other objects on smokeOnlyLayerMask
                // fall through the null-conditional call.
                scanForSmokeBuffer[0].fixTrans.GetComponent<FlammableSmoke>()?.Ignite();
            }
        }
    }

    /// <summary>
    /// srr is dereferenced directly after the two null-conditional lookups, so a platform is
    /// required. skipInit leaves the hitbox's ManualInit to the caller; updateStartScale divides
    /// fixTrans.startScale by the platform's scale on each axis.
    /// </summary>
    public void RocketEngineInit(StickyRoundedRectangle srr, Fix surfaceOffset, Vec2 position, Fix scale, int playerId, bool updateStartScale = true, bool skipInit = false)
    {
        this.srr = srr;

        groundVel = srr?.GetComponent<AnimateVelocity>();
        groundBody = srr?.GetComponent<BoplBody>();
        hitbox = GetComponent<DPhysicsBox>();
        fixTrans = GetComponent<FixTransform>();

        if (!skipInit)
        {
            hitbox.ManualInit();
        }

        hitbox.Scale = scale;
        srr.UpdateBounds();

        LocalPlatformPosition = srr.LocalPlayerPosFromPos(position);
        SurfaceOffset = surfaceOffset;

        childAnimation = transform.GetChild(0).GetComponent<SpriteAnimator>();
        particleSmoke = transform.GetChild(1).GetComponent<ParticleSystem>();
        particleSmoke.transform.localScale = (float)scale * new Vector3(1, 1, 1);

        ownerId = playerId;
        isEngineOn = false;
        inStoppingAnimation = false;

        childAnimation.enabled = true;
        timeSinceEngineStarted = 0;
        // The engine is not on yet: StartEngine runs only when the start animation ends, so no
        // force is applied during start-up.
        childAnimation.beginAnimThenDoAction(FireData.GetAnimation("start"), StartEngine);

        AudioManager.Get().Play("startEngine");


        // The requested scale is clamped to the hitbox's range, and the clamped value drives
        // SurfaceOffset and the hitbox; e.g. scale 3 with MaxScale 2 gives 2 and doubles the
        // surface offset.
        Fix finalScale = Fix.Clamp(scale, hitbox.MinScale, hitbox.MaxScale);

        LocalPlatformPosition = srr.LocalPlayerPosFromPos(position);
        SurfaceOffset = surfaceOffset;

        SurfaceOffset *= finalScale;

        hitbox.Scale = finalScale;
        prevScale = finalScale;

        if (updateStartScale)
        {
            fixTrans.startScale = new Vector3(fixTrans.startScale.x / srr.transform.localScale.x, fixTrans.startScale.y / srr.transform.localScale.y, 1);
        }

        // Each axis is finalScale divided by the platform's scale, e.g. finalScale 1 on a platform
        // scaled 2 gives 0.5.
        transform.localScale = new Vector3((float)finalScale / srr.transform.localScale.x, (float)finalScale / (float)srr.transform.localScale.y, 1);



        DetPhysics.Get().AddBoxToRR(gameObject.GetInstanceID(), srr.gameObject.GetInstanceID());

        RepositionOnParent();
    }

    void StartEngine()
    {
        childAnimation.beginAnimation(FireData.GetAnimation("loop"));
        inStoppingAnimation = false;
        isEngineOn = true;
        particleSmoke.Play();
        timeSinceEngineStarted = 0;
    }

    void TurnOff()
    {
        isEngineOn = false;
        // Shows one default frame before disabling the animator, so no flame sprite remains.
        childAnimation.beginAnimation(new SpriteFrame[1] { default });
        childAnimation.enabled = false;
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        if(fixTrans.Scale != prevScale)
        {
            // E.g. prevScale 1 and Scale 1.5 multiply SurfaceOffset by 1.5, keeping the engine at
            // the same relative distance from the surface.
            Fix scaleMultiplier = fixTrans.Scale / prevScale;
            SurfaceOffset *= scaleMultiplier;
            prevScale = fixTrans.Scale;
        }

        if (!isEngineOn) return;

        // Runs before the time-stop check, so the flame still ignites smoke while time is stopped.
        BlowUpSmokeTouchingTheFire();

        if (GameTime.IsTimeStopped())
        {
            if (!particleSmoke.isPaused)
            {
                particleSmoke.Pause();
            }
            return;
        }
        else
        {
            if (particleSmoke.isPaused)
            {
                particleSmoke.Play();
            }
        }

        Vec2 thrusterPosition = srr.PositionFromLocalPlayerPos(LocalPlatformPosition);
        Vec2 normal = srr.currentNormal(thrusterPosition);

        if (!inStoppingAnimation)
        {
            // inStoppingAnimation makes this fire once; the engine stays on, and keeps pushing,
            // until the end animation calls TurnOff.
            if (timeSinceEngineStarted > ForceAnim.keys[ForceAnim.keys.Length - 1].time || thrusterPosition.y < SceneBounds.WaterHeight)
            {
                inStoppingAnimation = true;
                AudioManager.Get().Play("endEngine");
                childAnimation.beginAnimThenDoAction(FireData.GetAnimation("end"), TurnOff);
                particleSmoke.Stop();
                return;
            }
        }

        timeSinceEngineStarted += GameTime.FixedDeltaTime(Constants.ENVIRONMENTAL_PLAYER_ID, simDeltaTime);

        // Magnitude is the curve value at the elapsed time times hitbox scale; direction is the
        // negated surface normal, into the platform at the anchor.
        Vec2 currentForce = ForceAnim.Evaluate(timeSinceEngineStarted) * -normal * hitbox.Scale;

        Tools.Debug_DrawLine_fu(thrusterPosition, thrusterPosition + currentForce, Color.red);


        // Applied at the anchor rather than the body center, so an off-center engine also turns
        // the platform.
        groundBody.AddForceAtPosition(currentForce, thrusterPosition);
        if(groundVel != null && groundVel.HomeIsMovable)
        {
            // Keeps the AnimateVelocity home position, and its rotation outside rotation mode, on
            // the pushed body so it follows the platform.
            groundVel.HomePosition = groundBody.position;
            if (!groundVel.isInRotationMode())
            {
                groundVel.homeRotation = groundBody.rotation;
            }
        }
    }

    /// <summary>
    /// Skips when the platform body is gone. The anchor point is raised by SurfaceOffset along the
    /// hitbox's up. That point's offset from the platform position, and the hitbox's right vector,
    /// are then complex-multiplied by a vector built from 2π minus the platform rotation, giving
    /// the pose passed to SetRelativePositionOfChildBody.
    /// </summary>
    public void RepositionOnParent()
    {
        if (groundBody == null || groundBody.IsDestroyed) return;

        Vec2 thrusterPosition = srr.PositionFromLocalPlayerPos(LocalPlatformPosition);

        if (hitbox != null && !hitbox.IsDestroyed)
        {
            thrusterPosition += hitbox.up * SurfaceOffset;

            Vec2 rot180 = new Vec2(Fix.PiTimes2 - srr.rr.rotation);
            Vec2 newPos = Vec2.ComplexMul(rot180, thrusterPosition - srr.rr.position);
            Vec2 newRot = Vec2.ComplexMul(hitbox.right, rot180);

            hitbox.SetRelativePositionOfChildBody(newPos, newRot);

        }

    }

    private void Update()
    {
        if (isEngineOn && !GameTime.IsTimeStopped())
        {
            // The loop sound is requested from Unity's per-frame Update, not the simulation tick,
            // and not while time is stopped.
            AudioManager.Get().PlayOrContinueLoop("loopEngine");
        }
    }

}
