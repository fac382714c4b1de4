/*
 * Turns the player into a spinning, bouncing ball while an ability button is held, using
 * deterministic Fix math on a BoplBody and a DPhysicsCircle. OnEnterAbility copies the player's
 * position and velocity into the ball. UpdateSim keeps an optional rope attached and pulls the
 * ball along it. LateUpdateSim grows the collider along scaleOnEnter, then shrinks it along
 * ScaleOnExit once the button is released or maxDuration passes. ExitAbility passes body state and
 * the rope back through AbilityExitInfo, and the steps share the rope reference, attachment end
 * and scale bookkeeping fields.
 */
using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;

[RequireComponent(typeof(DPhysicsCircle))]
public class BounceBall : MonoUpdatable, IAbilityComponent, ICollisionCallback
{
    [HideInInspector]
    public int playersKilledThisUse;
    [HideInInspector]
    public RopeBody ropeBody;
    [HideInInspector]
    public bool topAttachment;

    public Fix maxDuration = 10.ToFix();
    public bool IsCancellable = true;
    public Fix RopePlayerMass01 = 0.5.ToFix();

    private PlayerInfo playerInfo;
    private SpriteAnimator animator;
    private SpriteRenderer spriteRen;
    private BoplBody body;
    private Ability ability;
    private SpriteRenderer slimeTrail;
    private DPhysicsCircle collisionCircle;
    private Player player;
    /// <summary>
    /// Rope number captured on entry; if the same RopeBody later reports a different number,
    /// UpdateRopeAttachment stops treating it as this ball's rope and clears ropeBody.
    /// </summary>
    private uint ropeNumberOnEnter;


    private List<Projectile> projectileChildren = new List<Projectile>(); //does not need to be in rollback

    public AnimationCurveFixed scaleOnEnter;

    public Fix minRopeLength;
    public Fix ropePullStr;
    public Fix sqrdMaxRopeSeparation;
    private Vec2 prevPlayerVel;

    [System.NonSerialized]
    public Fix timeSinceActivation;
    /// <summary>
    /// Counts simulated time since the shrink phase began; it is compared against exitTime and fed
    /// into ScaleOnExit.
    /// </summary>
    Fix timeSinceExitStarted = Fix.Zero;

    bool IsExiting = false;
    public Fix exitTime = 0.2f.ToFix();
    public AnimationCurveFixed ScaleOnExit;
    /// <summary>
    /// Total scale added by scaleOnEnter, so that subtracting it at exit removes only the ability's
    /// growth and keeps scale changes from other sources.
    /// </summary>
    Fix scaleSum = Fix.Zero;
    Fix exitScale = Fix.One;
    /// <summary>
    /// Collider scale written at the end of the previous tick; during exit the difference from it
    /// reveals scale changes made elsewhere, which are folded into exitScale.
    /// </summary>
    Fix scaleLastFrame = Fix.One;

    public Fix playerCollisionBounce = 10.ToFix();
    public Fix shockwaveForce = 100.ToFix();

    public override void Init()
    {
    }

    public void OnScaleChanged(Fix scaleMultiplier)
    {

    }

    public Player getPlayer()
    {
        return player;
    }

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        animator = GetComponent<SpriteAnimator>();
        spriteRen = GetComponent<SpriteRenderer>();
        body = GetComponent<BoplBody>();
        collisionCircle = GetComponent<DPhysicsCircle>();
        collisionCircle.RegisterCollisionCallback(this);
        ability = GetComponent<Ability>();
        // Relies on hierarchy order: the renderer at index 1, inactive ones included, is taken as
        // the slime trail, so reordering children changes which renderer gets the player material.
        slimeTrail = GetComponentsInChildren<SpriteRenderer>(true)[1];
    }

    public void OnEnterAbility()
    {
        // The collider must be initialised before GetStartRadius and Scale are read below.
        if (!collisionCircle.initHasBeenCalled)
        {
            collisionCircle.ManualInit();
        }
        playersKilledThisUse = 0;
        AudioManager.Get().Play("rockBounce");
        IsExiting = false;
        timeSinceExitStarted = 0.ToFix();
        timeSinceActivation = Fix.Zero;
        playerInfo = ability.GetPlayerInfo();
        player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);
        ropeBody = playerInfo.ropeBody;
        if(playerInfo.ropeBody != null)
            ropeNumberOnEnter = playerInfo.ropeBody.number;
        else
            ropeNumberOnEnter = 0;
        topAttachment = playerInfo.topAttachment;
        spriteRen.material = playerInfo.playerMaterial;
        slimeTrail.material = playerInfo.playerMaterial;
        body.rotation = 0.ToFix();
        scaleSum = 0.ToFix();
        // Gives -1 when the player moves right and +1 when moving left or not moving horizontally,
        // so the spin direction follows the travel direction.
        Fix sign = (Vec2.Dot(Vec2.right, playerInfo.selfImposedVelocity) <= 0 ? 1 : -1).ToFix();

        Vec2 vel = playerInfo.externalVelocity + playerInfo.selfImposedVelocity;
        prevPlayerVel = vel;
        if (playerInfo.isGrounded)
        {
            // Lifts the centre one start radius, scaled by the entry curve at time zero, along the
            // ground's up vector from the contact point so the ball does not start inside the
            // platform.
            Vec2 pos = playerInfo.currentlyAttachedGround.PositionFromLocalPlayerPos(playerInfo.groundedLocalPosition, playerInfo.radius) + collisionCircle.GetStartRadius()*playerInfo.upVector*scaleOnEnter.Evaluate(0.ToFix());

            body.position = pos;
            transform.position = pos.ToVector();
            // Spin is speed × sign × radius × 0.2; at speed 10 and radius 1 that gives 2 in
            // magnitude.
            body.angularVelocity = Vec2.Magnitude(playerInfo.externalVelocity + playerInfo.selfImposedVelocity) * sign * collisionCircle.GetStartRadius()*0.2f.ToFix();
            // A grounded start keeps only two thirds of the player's velocity, while an airborne
            // start keeps all of it.
            body.velocity = vel * 0.6667f.ToFix();
        }
        else
        {
            body.position = playerInfo.position;
            transform.position = playerInfo.position.ToVector();
            body.velocity = vel;
            body.angularVelocity = Vec2.Magnitude(vel) * sign * collisionCircle.GetStartRadius() * 0.2f.ToFix();
        }

        // Larger players spin more slowly for the same speed; a player scale of 2 halves the spin.
        body.angularVelocity /= player.Scale;
        if (ropeBody != null)
        {
            body.angularVelocity = Fix.Zero;
            // Stretches a short rope so that its total length reaches minRopeLength × scale; with
            // minRopeLength 4, scale 1.5 and 10 segments, the separation becomes 0.6.
            if (ropeBody.segmentSeparation * ropeBody.segmentCount.ToFix() < minRopeLength * collisionCircle.Scale)
            {
                ropeBody.segmentSeparation = collisionCircle.Scale * minRopeLength / ropeBody.segmentCount.ToFix();
            }
        }
    }

    public void UpdateRopeAttachment(Fix simDelta)
    {
        if (ropeBody != null && ropeNumberOnEnter != ropeBody.number)
        {
            ropeBody = null;
        }

        int attachmentIndex = 0;
        if (ropeBody != null)
        {
            // The top end of the rope is segment 0, and the other end is the last segment.
            attachmentIndex = topAttachment ? 0 : (ropeBody.segmentCount - 1);
        }
        //Checks if there is a rope attached
        if (ropeBody != null)
        {
            if (ropeBody.enabled)
            {
                Player ownerPlayer = (PlayerHandler.Get().GetPlayer(playerInfo.playerId));
                // Only the rope's owner can let go, by pressing jump.
                if (ownerPlayer.Id == ropeBody.ownerId)
                {
                    if (ownerPlayer.jumpButton_PressedThisFrame())
                    {
                        //letting go of the rope
                        body.velocity = (ropeBody.segment[attachmentIndex] - ropeBody.segmentPrev[attachmentIndex]) / GameTime.FixedTimeStep;
                        AttachRope(null, topAttachment);
                        AudioManager.Get().Play("hookshotLetGo");
                    }
                }
            }
        }

        //Now the rope can have been reseted, must check again
        if (ropeBody != null && ropeBody.enabled)
        {
            ropeBody.SetTimeInAir(100.ToFix(), topAttachment);
            // A zero RopePlayerMass01 is treated as 0.5, the same default AttachRope uses.
            ropeBody.SetMass01(RopePlayerMass01 == Fix.Zero ? 0.5.ToFix() : RopePlayerMass01, topAttachment, collisionCircle.Scale);
            // Feeds the rope the ball's velocity change since the last tick, so that rope and ball
            // react to each other.
            ropeBody.SetForce(body.velocity - prevPlayerVel, topAttachment);
            prevPlayerVel = body.velocity;

            int bodyAttachmentIndex = topAttachment ? 0 : ropeBody.segmentCount - 1;
            if (!ropeBody.hasBeenDettached)
            {
                // Points the ball's up from its position toward the opposite end of the rope.
                body.up = -Vec2.NormalizedSafe(body.position - ropeBody.segment[ropeBody.segmentCount - 1 - bodyAttachmentIndex]);
            }

            if (ropeBody.hookHasArrived && !GameTime.IsTimeStopped() && !ropeBody.hasBeenDettached && ropeBody.hookHasArrived)
            {

                // Offset from the attached segment to the ball; when its squared length exceeds
                // sqrdMaxRopeSeparation, it is rescaled to a length equal to that same value
                // before it becomes an impulse scaled by ropePullStr and body scale.
                Vec2 forceVec = (body.position - ropeBody.segment[bodyAttachmentIndex]);

                if (Vec2.SqrMagnitude(forceVec) > sqrdMaxRopeSeparation)
                {
                    forceVec = Vec2.NormalizedSafe(forceVec) * sqrdMaxRopeSeparation;
                }

                body.AddForce(forceVec * ropePullStr * body.Scale, ForceMode2D.Impulse);
                ropeBody.segment[bodyAttachmentIndex] = body.position;//use bodyposition so player velocity is not effected when going into rope ability
            }
            else
            {
                // Until the pull applies, the rope end simply follows the ball.
                ropeBody.segment[bodyAttachmentIndex] = body.position;
            }
        }
    }

    /// <summary>
    /// Before switching ropes, resets the old rope's end to a free end: long time in air, gravity
    /// force, and mass reset at scale One. The new rope may be null, which detaches.
    /// </summary>
    public void AttachRope(RopeBody rope, bool topAttachment)
    {
        if (ropeBody != null)
        {
            if (topAttachment)
            {
                ropeBody.timeInAir_start = 100.ToFix();
                ropeBody.force_start = Vec2.down * DetPhysics.Get().ropeGravity;
            }
            else
            {
                ropeBody.timeInAir_end = 100.ToFix();
                ropeBody.force_end = Vec2.down * DetPhysics.Get().ropeGravity;
            }
            ropeBody.SetMass01(RopePlayerMass01 == Fix.Zero ? 0.5.ToFix() : RopePlayerMass01, topAttachment, Fix.One);
        }

        ropeBody = rope;
        this.topAttachment = topAttachment;
    }

    public void EnterAbilityClearRope()
    {
        // Resetting prevPlayerVel here keeps the next rope force from seeing a velocity jump left
        // over from earlier.
        prevPlayerVel = body.velocity;
        ropeBody = null;
    }

    public void ExitAbility(AbilityExitInfo exitInfo)
    {
        playersKilledThisUse = 0;
        // Restores the scale without the ability's growth, as captured when exiting began.
        body.Scale = exitScale;
        body.rotation = 0.ToFix();

        exitInfo.groundedSpeed = Vec2.Magnitude(body.velocity);
        exitInfo.isGrounded = false;
        // Zero horizontal velocity counts as facing right.
        exitInfo.isFacingRight = body.velocity.x >= 0;

        exitInfo.position = body.position;

        exitInfo.selfImposedVelocity = body.velocity;
        exitInfo.externalVelocity = Vec2.zero;
        exitInfo.currentlyAttachedGround = null;

        // The rope is handed to the exit info before the local reference is cleared.
        exitInfo.ropeAttachment = ropeBody;
        exitInfo.topAttachment = topAttachment;
        EnterAbilityClearRope();

        // The list overload refills projectileChildren, so arrows or other projectiles parented to
        // the ball are destroyed with it.
        GetComponentsInChildren<Projectile>(projectileChildren);

        for (int i = 0; i < projectileChildren.Count; i++)
        {
            Updater.DestroyFix(projectileChildren[i].gameObject);
        }
        ability.ExitAbility(exitInfo);
    }

    public override void UpdateSim(Fix SimDeltaTime)
    {
        UpdateRopeAttachment(SimDeltaTime);
    }

    public override void LateUpdateSim(Fix SimDeltaTime)
    {
        int attachmentIndex = 0;
        if (ropeBody != null)
        {
            attachmentIndex = topAttachment ? 0 : (ropeBody.segmentCount - 1);
        }
        //Let go of the rope if it is stretched too far
        if (ropeBody != null)
        {
            if (ropeBody.enabled)
            {
                // Compares squared distances of neighbouring segment pairs from index 0 up to
                // segmentCount − 3 against maxStretchLength, and releases the rope at the first
                // one over it.
                for (int s = 0; s < ropeBody.segmentCount - 2; s++)
                {
                    if (Vec2.SqrMagnitude(ropeBody.segment[s] - ropeBody.segment[s + 1]) > DetPhysics.Get().maxStretchLength)
                    {
                        //let go of the rope
                        body.velocity = (ropeBody.segment[attachmentIndex] - ropeBody.segmentPrev[attachmentIndex]) / GameTime.FixedTimeStep;
                        AttachRope(null, topAttachment);
                        break;
                    }
                }
            }
        }

        if ((!player.AbilityButtonIsDown(playerInfo.AbilityButtonUsedIndex012) && IsCancellable) || timeSinceActivation > maxDuration)
        {
            // Captures exitScale only once, on the first tick that meets an exit condition; for
            // example, scale 1.8 with scaleSum 0.8 gives an exitScale of 1.0.
            if (!IsExiting)
            {
                IsExiting = true;
                exitScale = collisionCircle.Scale - scaleSum;
            }
        }

        timeSinceActivation += GameTime.FixedDeltaTime(playerInfo.playerId, SimDeltaTime);
        if (IsExiting)
        {
            timeSinceExitStarted += GameTime.FixedDeltaTime(playerInfo.playerId, SimDeltaTime);

            // After exitTime the ability ends, and the return skips the scale update for the
            // destroyed state.
            if (timeSinceExitStarted > exitTime)
            {
                ExitAbility(new AbilityExitInfo());
                return;
            }
        }

        Fix scale;

        if (IsExiting)
        {
            // Any scale change applied from outside since the last tick is added to exitScale, so
            // the shrink curve works from the updated base.
            Fix scaleChangeLastFrame = collisionCircle.Scale - scaleLastFrame;
            exitScale += scaleChangeLastFrame;
            scale = ScaleOnExit.Evaluate(timeSinceExitStarted) * exitScale;

            collisionCircle.Scale = scale;
        }
        else
        {
            // The entry curve is added every tick rather than assigned, so it acts as a per-tick
            // increment: 0.1 for three ticks from 1.0 gives 1.3 with scaleSum 0.3.
            scale = scaleOnEnter.Evaluate(timeSinceActivation);
            Fix scaleChange = scale;
            collisionCircle.Scale += scaleChange;
            scaleSum += scaleChange;
        }
        scaleLastFrame = collisionCircle.Scale;
    }

    public void OnCollide(CollisionInformation collision)
    {
        // Collisions are ignored while the ball hangs on a rope.
        if (ropeBody != null)
            return;

        if (collision.layer == LayerMask.NameToLayer("Player"))
        {
            body.AddForce(collision.normal * playerCollisionBounce, ForceMode2D.Impulse);
        }
        else if (collision.layer == LayerMask.NameToLayer("Projectile"))
        {
            // Projectile contacts push with one tenth of the player-contact impulse.
            body.AddForce(collision.normal * playerCollisionBounce * 0.1f.ToFix(), ForceMode2D.Impulse);
        }
    }
}
