/*
 * Moves a player body over deterministic fixed-point platform surfaces, switching between a
 * grounded mode and an airborne mode. While airborne, gravity and horizontal air control change
 * selfImposedVelocity, and three raycasts along the velocity attach the body to the first
 * rounded-rectangle surface they hit. While grounded, position is held as a scalar
 * LocalPlatformPos on the attached StickyRoundedRectangle, and groundedSpeed along the surface is
 * accelerated from input or decayed. The world position is rebuilt from LocalPlatformPos through
 * PositionFromLocalPlayerPos. Jumping, platform drops and strong rope pulls leave the ground
 * through UnGround, and the SyncPhysicsTo overloads restore all of this state from a player
 * snapshot or from an ability's exit info.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using BoplFixedMath;
using System.Diagnostics.CodeAnalysis;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

/// <summary>
/// This physics script handles the movement player around deterministic platform surfaces
/// </summary>
[RequireComponent(typeof(IPlayerIdHolder))]
public class PlayerPhysics : MonoUpdatable
{
    /// <summary>
    /// Top grounded speed, exposed through Speed; grounded movement targets plus or minus this
    /// value, and air drag also uses it.
    /// </summary>
    [SerializeField] private Fix maxSpeed = (Fix)19f;
    public Fix jumpStrength = (Fix)30f;
    /// <summary>
    /// Grounded acceleration per second, fed to incrementTowards together with the fixed delta
    /// time.
    /// </summary>
    public Fix accel = (Fix)180f;
    /// <summary>
    /// Distance kept between the body centre and the surface; UpdateScale rescales it whenever the
    /// body scale changes.
    /// </summary>
    public Fix radius = (Fix)0.76f;
    [SerializeField] private bool ApplyGravity = true;
    [SerializeField] private bool SyncRotationToPlatform = true;

    /// <summary>
    /// Gravity adds gravity_accel times the modifier per call, and the same ratio over
    /// gravity_maxFallSpeed sets a drag that caps falling at gravity_maxFallSpeed.
    /// </summary>
    public Fix gravity_accel = (Fix)1.6f;
    public Fix gravity_maxFallSpeed = (Fix)27f;
    public Fix gravity_modifier = (Fix)1f;

    /// <summary>
    /// Scale that radius was last adjusted for, so that UpdateScale applies only the relative
    /// change.
    /// </summary>
    private Fix prevScal = Fix.One;
    /// <summary>
    /// Per-call multipliers on groundedSpeed when there is no directional input: ice keeps 87
    /// percent of the speed and other platforms keep half of it.
    /// </summary>
    private Fix IcePlatformSlipperyness01 = (Fix)0.87f;
    private Fix PlatformSlipperyness01 = (Fix)0.5f;
    private int[] phb = new int[10];

    /// <summary>
    /// When set, the next UpdateSim call does nothing except clear this flag.
    /// </summary>
    [NonSerialized] public bool skipNextUpdate;


    private PlayerBody body;
    private bool isGrounded;
    /// <summary>
    /// Surface the player is stuck to while isGrounded is true; UnGround does not clear it.
    /// </summary>
    private StickyRoundedRectangle attachedGround;

    /// <summary>
    /// Hit buffer reused across calls and passed by ref into the surface movement methods.
    /// </summary>
    private RaycastHit2D[] blockableTerrainHitBuffer = new RaycastHit2D[20];

    /// <summary>
    /// Bitmask with only bit 11 set, since 2 to the power 11 is 2048.
    /// </summary>
    public LayerMask collisionMask = (LayerMask)(int)Mathf.Pow(2f, 11f);

    public Fix jumpExtraXStrength = (Fix)0.6f;
    /// <summary>
    /// Fraction of the along-surface grounded velocity that a jump carries over.
    /// </summary>
    public Fix jumpKeptMomentum = (Fix)0.65f;
    public Fix jumpNormalScaleFactor = Fix.One;
    /// <summary>
    /// After a jump, the body moves at once by the new velocity times this factor.
    /// </summary>
    public Fix extraJumpTeleportMultiplier = (Fix)0.02f;

    public Fix airAccel = (Fix)10f;
    /// <summary>
    /// Multiplier that AddForce applies before adding to externalVelocity.
    /// </summary>
    public Fix inverseMass01 = (Fix)35f;

    private IPlayerIdHolder playerIdHolder;

    /// <summary>
    /// Can the player ungrounded through acceleration from rope?
    /// </summary>
    public bool cannotBeUngroundedByRopes = false;

    public Fix Speed
    {
        get
        { return maxSpeed; }
        set
        { maxSpeed = value; }
    }

    /// <summary>
    /// Signed speed along the attached surface; its sign follows the surface's forwards direction.
    /// </summary>
    public Fix groundedSpeed { get; set; }

    public override void Init() {}

    /// <summary>
    /// Registers with Updater on wake, before any simulation tick, and caches the PlayerBody and
    /// the id holder that later methods read.
    /// </summary>
    void Awake()
    {
        Updater.RegisterUpdatable(this);

        groundedSpeed = Fix.Zero;
        body = GetComponent<PlayerBody>();
        playerIdHolder = GetComponent<IPlayerIdHolder>();
       

    }

    void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position, (float)radius);
    }

    /// <summary>
    /// Rescales radius by the ratio of new to old scale: with prevScal 1 and scale 2 the radius
    /// goes from 0.76 to 1.52, and going back to scale 1 applies 0.5 and returns it to 0.76.
    /// </summary>
    public void UpdateScale()
    {
        if (prevScal != body.fixtrans.Scale)
        {
            Fix relativeScaleChange = body.fixtrans.Scale / prevScal;
            radius *= relativeScaleChange;
            prevScal = body.fixtrans.Scale;
        }
    }

    /// <summary>
    /// Grounded players are not moved here; only airborne players with gravity enabled get gravity
    /// and then raycasts that may attach them to a surface.
    /// </summary>
    public override void UpdateSim(Fix simDeltaTime)
    {
        if (skipNextUpdate)
        {
            skipNextUpdate = false;
            return;
        }

        UpdateScale();
        if (!isGrounded)
        {
            if (ApplyGravity)
            {
                AddGravityFactor();
                VelocityBasedRaycasts(true, simDeltaTime);
            }
            
        }

    }
    

    public PlayerBody GetPlayerBody()
    {
        return body;
    }

    /// <summary>
    /// Re-snaps a grounded body to its platform from LocalPlatformPos, so that it follows a
    /// platform that has moved or rotated, and then applies the rope pull.
    /// </summary>
    public override void LateUpdateSim(Fix SimDeltaTime)
    {
        if (isGrounded && attachedGround != null && attachedGround.IsDestroyed == false)
        {
            body.position = attachedGround.PositionFromLocalPlayerPos(LocalPlatformPos, radius);
            
            if(SyncRotationToPlatform)
                attachedGround.alignRotation(body);
            if (body.ropeBody != null)
            {
                if (body.ropeBody.enabled == true && body.ropeBody.hookHasArrived == true)
                {
                    RopeBody ropeBody = body.ropeBody;
                    // The rope end tied to this player is the first segment for a top attachment,
                    // otherwise the last one.
                    int idx = body.topAttachment ? 0 : ropeBody.segmentCount - 1;

                    Vec2 hookPointToUs = (ropeBody.segment[idx] - body.position);
                    //add some deadzone, to prevent microscopic effect on Velocity-streaks
                    if (Vec2.SqrMagnitude(hookPointToUs) >= (Fix)0.07)
                    {
                        // The pull grows linearly with the distance to the rope end and is applied
                        // only once the squared distance reaches 0.07.
                        body.externalVelocity += hookPointToUs * DetPhysics.Get().groundedPlayerRopeStr;
                    }

                    // Once the external velocity's component along the surface normal exceeds 30,
                    // the rope tears the player off the surface without a sound (unless disabled
                    // by cannotBeUngroundedByRopes).
                    if (Vec2.Dot(attachedGround.currentNormal(body), body.externalVelocity) >
                        (Fix)30f && cannotBeUngroundedByRopes == false)
                    {
                        UnGround(true, false);
                    }

                    // Pins the rope end to the player after the pull is computed, so the next tick
                    // measures the distance from the newly snapped position.
                    ropeBody.segment[idx] = body.position;
                }
            }
            
        }
        // Cleared every tick, grounded or not, so jumpedThisFrame only marks the tick in which
        // Jump ran.
        jumpedThisFrame = false;
    }
    


    public void AlignToGround()
    {
        if (attachedGround == null)
        {
            return;
        }

        Vec2 pos = attachedGround.PositionFromLocalPlayerPos(LocalPlatformPos, radius);
        body.position = pos;
        attachedGround.alignRotation(body);
    }

    /// <summary>
    /// Falling velocity converges to gravity_maxFallSpeed: with modifier 1, a = 1.6 / 27, and at y
    /// = -27 the drag term adds +1.6, which cancels the -1.6 of gravity. Space levels halve the
    /// modifier.
    /// </summary>
    public void AddGravityFactor()
    {
        Fix g = Constants.isSpaceLevel ? (gravity_modifier * (Fix)0.5f) : gravity_modifier;
        body.selfImposedVelocity += Vec2.down * gravity_accel * g;
        Fix a = (gravity_accel * g) / gravity_maxFallSpeed;
        body.selfImposedVelocity += Vec2.down * a * body.selfImposedVelocity.y;
       

    }

    public bool IsGrounded()
    {
        return isGrounded;
    }

    /// <summary>
    /// Same grounded steps as Move, except that the final surface speed is multiplied by
    /// roundedness and the move is always applied.
    /// </summary>
    public void MachoMove(Vec2 inputVector, Fix simDeltaTime,Fix roundedness)
    {
        if (isGrounded == false)
        {
            AirealMovement(inputVector.x, GameTime.FixedDeltaTime(playerIdHolder, simDeltaTime));
            VelocityBasedRaycasts(true, GameTime.FixedDeltaTime(playerIdHolder, simDeltaTime));
            return;
        }

        Fix max = maxSpeed;
        // The input is normalized before the dot with the surface's forwards direction, so the
        // alignment is a cosine between -1 and 1.
        Fix inputGndAlignment = InputGroundAlignment(Vec2.NormalizedSafe(inputVector));
        Fix normDotInput = Vec2.Dot(getAttachedGround().currentNormal(body), inputVector);

        Fix dir;
        // Input counts as movement if it is well aligned with the surface, or if it does not point
        // away from the surface and has at least 0.01 of alignment, so pushing mostly into a wall
        // with a slight sideways tilt still moves the player.
        if (Fix.Abs(inputGndAlignment) >= Constants.GROUNDALIGNMENTDEADZONE ||
            (normDotInput <= Fix.Zero && Fix.Abs(inputGndAlignment) >= (Fix)0.01f))
        {
            dir = (Fix)Fix.Sign(inputGndAlignment);
        }
        else
        {
            dir = Fix.Zero;
        }

        //handle deceleration of slipery platforms, by increasing deceleration
        if (attachedGround != null && dir == Fix.Zero)
        {
            // Without input, speed decays geometrically: from 10 it becomes 5 after one call on a
            // normal platform, and 8.7 on ice.
            if (attachedGround.isIcePlatform)
            {
                groundedSpeed *= IcePlatformSlipperyness01;
            }
            else
            {
                groundedSpeed *= PlatformSlipperyness01;
            }
        }
        else
        {
            groundedSpeed = incrementTowards(groundedSpeed, (dir * max), accel, GameTime.FixedDeltaTime(playerIdHolder, simDeltaTime));
        }

        // The surface can be destroyed or deactivated mid-move, in which case the player drops
        // instead of moving along it.
        if (attachedGround == null || attachedGround.IsDestroyed || !attachedGround.ThisGameObject().activeSelf)
        {
            UnGround();
            return;
        }

        if(SyncRotationToPlatform)
            attachedGround.alignRotation(body);

        Fix addedGroundedSpeedFromOutside = attachedGround.externalForceAlongSurface(body);

        // moveAlongSurface returns the new local position; player speed and the platform's own
        // push along the surface are added before the roundedness scaling.
        LocalPlatformPos = attachedGround.moveAlongSurface(body, radius, (groundedSpeed + addedGroundedSpeedFromOutside)*roundedness,
            GameTime.FixedDeltaTime(playerIdHolder.GetPlayerId(), simDeltaTime), LocalPlatformPos, ref blockableTerrainHitBuffer);
        
        DropPlatformTest();
    }
    

    /// <summary>
    /// move along the surface, 
    /// also test for surface that has been dropped by the player, allow the player to be dropped away
    /// </summary>
    public void Move(Vec2 inputVector, Fix simDeltaTime, bool moveAlongSurface = true, bool shouldBounce = false)
    {
        // Airborne players get air control and a collision sweep instead; the grounded steps below
        // need an attached surface.
        if (isGrounded == false)
        {
            AirealMovement(inputVector.x, GameTime.FixedDeltaTime(playerIdHolder, simDeltaTime));
            VelocityBasedRaycasts(true, GameTime.FixedDeltaTime(playerIdHolder, simDeltaTime));
            return;
        }

        Fix max = maxSpeed;
        Fix inputGndAlignment = InputGroundAlignment(Vec2.NormalizedSafe(inputVector));
        Fix normDotInput = Vec2.Dot(getAttachedGround().currentNormal(body), inputVector);

        Fix dir;
        if (Fix.Abs(inputGndAlignment) >= Constants.GROUNDALIGNMENTDEADZONE ||
            (normDotInput <= Fix.Zero && Fix.Abs(inputGndAlignment) >= (Fix)0.01f))
        {
            dir = (Fix)Fix.Sign(inputGndAlignment);
        }
        else
        {
            dir = Fix.Zero;
        }

        //handle deceleration of slipery platforms, by increasing deceleration
        if (attachedGround != null && dir == Fix.Zero)
        {
            if (attachedGround.isIcePlatform)
            {
                groundedSpeed *= IcePlatformSlipperyness01;
            }
            else
            {
                groundedSpeed *= PlatformSlipperyness01;
            }
        }
        else
        {
            groundedSpeed = incrementTowards(groundedSpeed, (dir * max), accel, GameTime.FixedDeltaTime(playerIdHolder, simDeltaTime));

        }

        if (attachedGround == null || attachedGround.IsDestroyed || !attachedGround.ThisGameObject().activeSelf)
        {
            UnGround();
            return;
        }
        
        if(SyncRotationToPlatform)
            attachedGround.alignRotation(body);
        
        Fix addedGroundedSpeedFromOutside = attachedGround.externalForceAlongSurface(body);
        // With moveAlongSurface false, speed and rotation still update and the drop test still
        // runs, but LocalPlatformPos is left unchanged.
        if (moveAlongSurface)
        {
            LocalPlatformPos = attachedGround.moveAlongSurface(body, radius, groundedSpeed + addedGroundedSpeedFromOutside,
                GameTime.FixedDeltaTime(playerIdHolder.GetPlayerId(), simDeltaTime), LocalPlatformPos,
                ref blockableTerrainHitBuffer);
        }
        DropPlatformTest();
    }

    /// <summary>
    /// When the platform reports this player as dropped, the normal is read before UnGround, the
    /// body is launched along it at walldropSpeed and advanced by one hundredth of the new
    /// velocity, and any ability is exited with matching airborne state.
    /// </summary>
    public void DropPlatformTest()
    {
        if (attachedGround == null || attachedGround.IsDestroyed || !attachedGround.ThisGameObject().activeSelf)
        {
            return;
        }
        
        if (attachedGround.AmIdropped(playerIdHolder.GetPlayerId(), out var walldropSpeed))
        {
            IAbilityComponent abilityComponent = GetComponent<IAbilityComponent>();
            Vec2 n = attachedGround.currentNormal(body);
            UnGround(true, false);
            body.selfImposedVelocity += n * walldropSpeed;
            body.position += (body.selfImposedVelocity / 100);
            if (abilityComponent != null)
            {
                abilityComponent.ExitAbility(new AbilityExitInfo() { groundedSpeed = Fix.Zero,isGrounded = false, selfImposedVelocity = body.selfImposedVelocity,position = body.position});
            }

        }
    }
    

    /// <summary>
    /// Scalar position on the attached surface; PositionFromLocalPlayerPos turns it, together with
    /// radius, into a world position.
    /// </summary>
    public Fix LocalPlatformPos { get; private set; }

    
    
    /// <summary>
    /// Moves along the current surface and, when PlatformHopMove reports a hop target, attaches to
    /// it and recurses with the leftover speed; the recursion stops once no hop target is returned.
    /// </summary>
    public void MoveAlongCurrentPlatFormSwapIfBlocked(PlayerBody body, Fix radius, Fix groundedSpeed, Fix deltaTime, 
        ref int[] platformHopBuffer)
    {
        Fix remainingSpeed = Fix.Zero;
        // Slots holding -1 are free; the current platform's instance id goes into the first free
        // slot, and nothing is recorded if the buffer is full.
        for (int i = 0; i < platformHopBuffer.Length; i++)
        {
            if (platformHopBuffer[i] == -1)
            {
                platformHopBuffer[i] = attachedGround.gameObject.GetInstanceID();
                break;
            }
        }
           

        StickyRoundedRectangle hopTarget;
        LocalPlatformPos = attachedGround.PlatformHopMove(body, radius, groundedSpeed, deltaTime,
            LocalPlatformPos, ref blockableTerrainHitBuffer, ref platformHopBuffer,
            out hopTarget, out remainingSpeed);
        
        if (hopTarget != null)
        {

            // The position argument is computed from the old surface before AttachToGround
            // replaces attachedGround, so the hand-off starts where the player left the old
            // surface.
            AttachToGround(hopTarget, attachedGround.PositionFromLocalPlayerPos(LocalPlatformPos, radius));
            MoveAlongCurrentPlatFormSwapIfBlocked(body,radius,remainingSpeed,deltaTime, ref platformHopBuffer);
        }
    }

    /// <summary>
    /// Carries the player only by the platform's own motion along its surface, with zero self
    /// speed, and discards external velocity.
    /// </summary>
    public void MoveAlongCurrentPlatForm(Fix simDeltaTime)
    {
        Fix platformSpeed = this.attachedGround.externalForceAlongSurface(body);
        body.externalVelocity = Vec2.zero;
        LocalPlatformPos = attachedGround.moveAlongSurface(body, radius, Fix.Zero + platformSpeed,
            GameTime.FixedDeltaTime(playerIdHolder.GetPlayerId(), simDeltaTime), LocalPlatformPos, ref blockableTerrainHitBuffer);
    }

    [HideInInspector]
    public bool jumpedThisFrame = false;

    /// <summary>
    /// Example on flat ground with normal (0,1), groundedSpeed 10 and the default fields: the
    /// factor (1+1)/1 is clamped to 1, the kept velocity is (6.5,0), and the result is (6.5,30). A
    /// wall normal (1,0) gives factor 1 plus 0.6 of sideways push, and a ceiling normal (0,-1)
    /// gives factor 0.
    /// </summary>
    public void Jump()
    {
        jumpedThisFrame = true;

        Vec2 n;
        if (isGrounded)
        {
            n = attachedGround.currentNormal(body);
        }
        else
        {
            n = Vec2.up;
        }

        Vec2 extraVector = new Vec2(n.x, Fix.Zero);

        Vec2 jumpVector = Vec2.up;
        Fix factor = ((n.y) + Fix.One) / jumpNormalScaleFactor;
        factor = Fix.Min((Fix)1f, factor);
        factor = Fix.Max((Fix)0f, factor);

        jumpVector *= factor;

        jumpVector += (extraVector) * jumpExtraXStrength;

        // (n.y, -n.x) is the surface tangent, so groundedSpeed becomes a world velocity along the
        // surface.
        Vec2 groundVelocity = new Vec2(n.y, -n.x) * groundedSpeed;
        Vec2 keptVel =  groundVelocity * jumpKeptMomentum;
        
        body.selfImposedVelocity = keptVel + jumpVector * jumpStrength;


        body.position += body.selfImposedVelocity * extraJumpTeleportMultiplier;
        transform.position = body.position;


            // Ungrounds with rotation reset and the jump sound; this also zeroes groundedSpeed,
            // which was already used above.
            UnGround(true, true);
    }


    /// <summary>
    /// Speeds of opposite sign restart from zero, then one step of acc * dt is taken toward the
    /// target, clamped at its magnitude. Example: 5 toward -19 with acc 180 and dt 1/60 resets to 0
    /// and returns -3. A zero target returns 0 for any nonzero current speed.
    /// </summary>
    public Fix incrementTowards(Fix currentSpeedx, Fix targetSpeed, Fix acc, Fix fixedDeltaTime)
    {
        if (currentSpeedx * targetSpeed < Fix.Zero)
        {
            currentSpeedx = Fix.Zero;
        }

        Fix temp = currentSpeedx + ((fixedDeltaTime) * ((Fix)Fix.Sign(targetSpeed)) * (acc));

        if (Fix.Abs(temp) > Fix.Abs(targetSpeed))
        {
            temp = targetSpeed;
        }


        return temp;
    }

    public event Action<Fix> OnNoLongerGrounded;
    /// <summary>
    /// DO NOT USE, USE THE PHYSICS UPDATER INSTEAD METHODS
    /// </summary>
    public void UnGround(bool nullRotation = true, bool playSoundEffect = true)
    {
        groundedSpeed = Fix.Zero;
        isGrounded = false;

        if (attachedGround != null)
        {
            Fix expandDist = (Fix)0.05f;
            body.position += attachedGround.currentNormal(body) * expandDist;
        }
        var oldRot = body.rotation;

        if (nullRotation)
        {
            body.rotation = Fix.Zero;
            transform.rotation = Quaternion.identity;
        }
            

        if (OnNoLongerGrounded != null)
            OnNoLongerGrounded.Invoke(oldRot);
        if (playSoundEffect)
        {
            AudioManager.Get().Play("slimeJump" + playerIdHolder.GetPlayerId().ToString());
        }
    }

    public StickyRoundedRectangle getAttachedGround()
    {
        return attachedGround;
    }
    /// <summary>
    /// The alignment of the input and the players current ground, if the player is on the ground.
    /// If the player is airborne, the input is compared to world right
    /// </summary>
    /// <param name="inputVector"></param>
    /// <returns></returns>
    public Fix InputGroundAlignment(Vec2 inputVector)
    {
        // While grounded, the alignment is measured against the surface's forwards direction.
        Vec2 alignmentVector = attachedGround != null ? attachedGround.forwardsDirection(body) : Vec2.right;
        return Vec2.Dot(inputVector, alignmentVector);
    }

    /// <summary>
    /// Simulate player movement, while player is airborne, they are moved by the input, and the selfImposedVelocity
    /// </summary>
    /// <param name="inputHorz"></param>
    /// <param name="simDeltaTime"></param>
    public void AirealMovement(Fix inputHorz, Fix simDeltaTime)
    {
        body.selfImposedVelocity += new Vec2((inputHorz * airAccel), Fix.Zero);

        Fix addedFactor = airAccel / (maxSpeed + airAccel);
        body.selfImposedVelocity += Vec2.left * addedFactor * body.selfImposedVelocity.x;
      

    }

    public void AddForce(Vec2 force)
    {
        body.externalVelocity += force * inverseMass01;
    }

    public event Action<RaycastInformation> OnAttachedToGround;
    
    /// <summary>
    /// Sweeps three rays of length speed * dt along the velocity, from the front of the body and
    /// from both sides at radius distance. The first hit in the order front, right, left wins, and
    /// true is returned on a hit even when attaching is off. Zero velocity gives a zero direction
    /// and zero length.
    /// </summary>
    public bool CollisionRaycasts(bool attachToGroundIfHit, Vec2 velocity, Fix simDeltaTime)
    {
        Fix speed = Vec2.Magnitude(velocity);
        Fix dist = speed * GameTime.FixedDeltaTime(playerIdHolder, simDeltaTime);

        Vec2 up = body.up;


        Vec2 fwd = body.position;
        Vec2 dir = speed == Fix.Zero ? Vec2.zero : velocity / speed;
        Vec2 right = new Vec2(-dir.y, dir.x);
        
        
        
        Vec2 frontOrigin = fwd + dir * radius;
        Vec2 rightOrigin = fwd - right * radius;
        Vec2 leftOrigin = fwd + right * radius;
        
        RaycastInformation hitFront = checkForWall(frontOrigin, dir, dist);
        if (hitFront)
        {
            if (attachToGroundIfHit)
            {
                CollideWithGround(hitFront, hitFront.nearPos);
            }
            return true;
        }
        

        RaycastInformation hitRight = checkForWall(rightOrigin, dir, dist);
        if (hitRight)
        {
            if (attachToGroundIfHit)
            {
                // Side rays start radius away from the centre, so the hit point is shifted back by
                // the same offset to give a centre-line attach location.
                CollideWithGround(hitRight, hitRight.nearPos + right * radius);
            }
            return true;
        }

        RaycastInformation hitLeft = checkForWall(leftOrigin, dir, dist);
        if (hitLeft)
        {
            if (attachToGroundIfHit)
            {
                CollideWithGround(hitLeft, hitLeft.nearPos - right * radius);
            }
            return true;

        }

        return false;
    }

    /// <summary>
    /// Accelerate fx speed towards target speed, with acceleration fx
    /// </summary>
    /// <param name="currentSpeedx"></param>
    /// <param name="targetSpeed"></param>
    /// <param name="acc"></param>
    /// <param name="simDeltaTime"></param>
    /// <returns></returns>
    public Fix accelerateTowards(Fix currentSpeedx, Fix targetSpeed, Fix acc, Fix simDeltaTime)
    {
        // Steps acc * dt toward the target and clamps any overshoot. Example: from 8 toward 10
        // with 180 and dt 1/60, 11 is clamped to 10. From -2 toward 0, the step to 1 crosses zero,
        // so 0 is returned.
        Fix dt = GameTime.FixedDeltaTime(playerIdHolder, simDeltaTime);
        Fix targetSpeedx = Fix.Zero;
        Fix sign = (Fix)Fix.Sign(targetSpeed - currentSpeedx);
        targetSpeedx = (currentSpeedx) + (sign *
                                          dt * (acc));

        if (targetSpeed == Fix.Zero && currentSpeedx * targetSpeedx <= Fix.Zero)
            return targetSpeed;


        if (sign >= Fix.Zero && currentSpeedx <= targetSpeed && targetSpeedx > targetSpeed)
        {
            targetSpeedx = targetSpeed;
        }
        else if (sign < Fix.Zero && currentSpeedx >= targetSpeed && targetSpeedx < targetSpeed)
        {
            targetSpeedx = targetSpeed;
        }

        return targetSpeedx;
    }
    
    /// <summary>
    /// attach the player entity to a sticky wall at a given position
    /// </summary>
    private void CollideWithGround(RaycastInformation collision, Vec2 location)
    {
        // The surface component is taken from the object that was hit, and OnAttachedToGround
        // fires only after the attachment has been made.
        AttachToGround(collision.pp.fixTrans.GetComponent<StickyRoundedRectangle>(), location);

        if (OnAttachedToGround != null)
            OnAttachedToGround(collision);
    }
    
    /// <summary>
    /// offset the body by a given amount
    /// </summary>
    public void ApplyOffset(Vec2 offset)
    {
        if (offset == Vec2.zero)
        {
            return;
        }

        // While grounded the offset does not move the body directly; the shifted point is turned
        // back into a local surface position, and body.position stays at the position before the
        // offset.
        if (attachedGround != null)
        {
            body.position = attachedGround.PositionFromLocalPlayerPos(LocalPlatformPos,radius); //needs to update before local position is calculated
            LocalPlatformPos = attachedGround.LocalPlayerPosFromPos(body.position + offset, radius);
        }
        else
        {
            body.position += offset;
        }

    }

    /// <summary>
    /// attach the player to the given platform surface at the given location
    /// </summary>
    public void AttachToGround(StickyRoundedRectangle wall, Vec2 location)
    {
        // The incoming velocity is kept only as its 2D cross product with the normal, which is the
        // component along the surface. With normal (0,1) and velocity (5,-20) the result is 5, so
        // the fall speed is discarded.
        attachedGround = wall;
        isGrounded = true;

        groundedSpeed = Vec2.Cross(body.selfImposedVelocity, attachedGround.currentNormal(body));

        // Converting to local and back to world puts the body on the surface at radius distance,
        // whatever location was passed in.
        LocalPlatformPos = attachedGround.LocalPlayerPosFromPos(location, radius);
        Vec2 pos = attachedGround.PositionFromLocalPlayerPos(LocalPlatformPos, radius);
        body.position = pos;

        body.selfImposedVelocity = Vec2.zero;
        body.externalVelocity = Vec2.zero;

        body.transform.position = pos;

        attachedGround.alignRotation(body);
    }

    /// <summary>
    /// Cast a ray from a given position in the direction and distance of the speed, against the closest rounded rectangle
    /// </summary>
    private RaycastInformation checkForWall(Vec2 pos, Vec2 dir, Fix speed)
    {
        RaycastInformation hit = DetPhysics.Get().RaycastToClosestRoundedRect(pos, dir, speed);

        Fix length = (Fix)10;
        Debug.DrawLine(pos, (pos+speed*dir), Color.cyan);
        Debug.DrawLine(pos, hit.nearPos, Color.green);

        return hit;
    }

    /// <summary>
    /// raycast against the player body, cast our body collider in the direction of where our velocity will take us.
    /// </summary>
    /// <returns></returns>
    public bool VelocityBasedRaycasts(bool attachToGroundIfHit, Fix simDeltaTime)
    {
        return CollisionRaycasts(attachToGroundIfHit, body.Velocity, simDeltaTime);
    }

    /// <summary>
    /// set the physics information to match the playerInfo
    /// </summary>
    public void SyncPhysicsTo(PlayerInfo playerInfo)
    {
        //Reset our attachment status
        isGrounded = playerInfo.isGrounded;
        
        UpdateScale();
        
        
        if (isGrounded)
        {
            attachedGround = playerInfo.currentlyAttachedGround;
            isGrounded = true;

            LocalPlatformPos = playerInfo.groundedLocalPosition;

            body.position = attachedGround.PositionFromLocalPlayerPos(LocalPlatformPos, radius);
            transform.position = body.position;
            body.selfImposedVelocity = Vec2.zero;
            body.externalVelocity = playerInfo.externalVelocity;
            groundedSpeed = playerInfo.groundedSpeed;
            attachedGround.alignRotation(body);


        }
        else
        {
            body.externalVelocity = playerInfo.externalVelocity;
            body.selfImposedVelocity = playerInfo.selfImposedVelocity;
            
            body.position = playerInfo.position;
            transform.position = playerInfo.position;

            body.rotation = Fix.Zero;
            transform.rotation = Quaternion.identity;
            attachedGround = null;
            groundedSpeed = Fix.Zero;

        }

    }
    /// <summary>
    /// set the physics information to match the playerInfo
    /// </summary>
    public void SyncPhysicsTo(AbilityExitInfo exitInfo)
    {
        //Reset our attachment status
        isGrounded = exitInfo.isGrounded;
        
        UpdateScale();

        if (isGrounded  && exitInfo.currentlyAttachedGround != null &&
            exitInfo.currentlyAttachedGround.rr != null && 
            exitInfo.currentlyAttachedGround.IsDestroyed == false)
        {
            groundedSpeed = exitInfo.groundedSpeed;
            
            //The player was exiting ability while on a platform, start grounded
            attachedGround = exitInfo.currentlyAttachedGround;
            isGrounded = true;

            Vec2 ourPosition =attachedGround.PositionFromLocalPlayerPos(exitInfo.groundedLocalPosition, exitInfo.radius);
                
            LocalPlatformPos = attachedGround.LocalPlayerPosFromPos(ourPosition, radius);

            body.position = ourPosition;
            body.externalVelocity = exitInfo.externalVelocity;
            body.selfImposedVelocity = Vec2.zero;

            // The transform takes the exit position, while body.position takes the surface
            // position computed above.
            body.transform.position = exitInfo.position;
            
            attachedGround.alignRotation(body);


        }
        else
        {
            //The player exited an ability while airborne
            body.externalVelocity = exitInfo.externalVelocity;
            body.selfImposedVelocity = exitInfo.selfImposedVelocity;

            body.position = exitInfo.position;
            body.transform.position = exitInfo.position;

            attachedGround = null;
            groundedSpeed = Fix.Zero;
            
            //Ensure reset for rotation
            body.rotation = Fix.Zero;
            transform.rotation = Quaternion.identity;

        }

    }

}
