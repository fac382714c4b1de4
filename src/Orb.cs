/*
 * Runs a fixed-point projectile orb. Initialize resets it into the charging state, Release
 * launches it, and Stop returns it to charging. On each tick, UpdateSim damps its velocity, eases
 * its hitbox scale and emits a beam while firing. Collisions arrive through OnCollide, which
 * redirects the velocity, pushes players and, behind a per-collider cooldown ring buffer, applies
 * the effect for the orb type: blink, grow, shrink or duplicate. ApplyBeam turns the orb into a
 * beam orb and charges it until it fires its own beam. Each bounce that passes the cooldown counts
 * toward self-destruction once more than 30 have happened.
 */
using BoplFixedMath;
using System;
using UnityEngine;

public class Orb : MonoUpdatable, ICollisionCallback
{
    /// <summary>
    /// Initialize and Stop set this to charging, and Release sets it to released.
    /// </summary>
    OrbState state = OrbState.charging;

    public enum OrbState
    {
        charging,
        released,
        bounced
    }
    [NonSerialized]
    public OrbType orbType = OrbType.orb;
    public enum OrbType
    {
        orb,
        blink,
        grow,
        shrink,
        duplicator,
        beam
    }

    public Fix speed;
    /// <summary>
    /// Indexed by (int)orbType, so the six entries must stay in the enum's declared order, and a
    /// new OrbType needs a matching color here or updateColor indexes past the end.
    /// </summary>
    Color[] orbTypeColors = new Color[] { Color.black, Color.cyan, (Color.green + Color.yellow) * 0.5f, (Color.red + Color.yellow) * 0.5f, Color.blue, Color.red };

    Vector3 innerLocalPos;
    SpriteRenderer innerCircle;

    /// <summary>
    /// Inner-circle offsets chosen by the ability button in Initialize: 0, 1, or any other value.
    /// </summary>
    public Vector2 innerLocalPos0;
    public Vector2 innerLocalPos1;
    public Vector2 innerLocalPos2;

    /// <summary>
    /// Last factor passed to ModifyScale, which divides by it, so Initialize sets it to one before
    /// the first call.
    /// </summary>
    Fix prevScaleMod;
    Vec2 dir;
    public Fix friction01;
    public Fix stopFriction01;
    public Fix stoppingAcc;
    public Fix stopSize;
    public Fix travelSize;
    public Fix scaleLerpFactor01;

    public Fix playerForce;

    public Fix exitScaleTime;
    public AnimationCurveFixed exitScaleAnim;

    ShootQuantum shootQuantum;
    ShootScaleChange[] shootScaleChanges;
    ShootDuplicator shootDuplicator;

    /// <summary>
    /// Cooldown entry for one collider: its hierarchy number and the tick of its last counted
    /// bounce.
    /// </summary>
    public struct HitObject
    {
        public int hierarchyNumber;
        public int simulationTickOfLastBounce;
    }

    const int ringBuffersize = 30;
    /// <summary>
    /// Fixed ring of 30 recently hit colliders; once full, new entries overwrite the oldest. Unused
    /// slots are zeroed, so they read as hierarchy number 0 hit on tick 0.
    /// </summary>
    HitObject[] colliders = new HitObject[ringBuffersize];
    int ringBufferHead = 0;

    int lastPlayerClonedId;
    int lastPlayerClonedTick;

    const int maxBouncesBeforeSelfDestroy = 30;
    int bounces = 0;

    /// <summary>
    /// Starts far in the past so the duplicator's 20-tick check in OnCollide passes on the first
    /// hit.
    /// </summary>
    int simTicksAtLastDuplication = -1000;

    const int ticksBetweenBounces = 20;

    Fix timeSinceBeamStart;
    public Fix beamDuration;
    private DetPhysics.BeamColors beamColors;

    public Fix wallAcc;      // If we touchi a wall, we push ourselfs of it with this acclereation

    SpriteRenderer arrow;
    SpriteRenderer spriteRen;

    [NonSerialized]
    public FixTransform fixTrans;

    Projectile projectile;
    DPhysicsCircle hitbox;
    BoplBody body;

    /// <summary>
    /// Stop sets these so the arrow reappears a tick later in UpdateSim instead of immediately.
    /// </summary>
    bool delayedEnable = false;
    int framesUntilEnable = 0;

    bool isFiringBeam = false;
    /// <summary>
    /// Charge in 0..1 built up by ApplyBeam; at one the orb starts firing.
    /// </summary>
    Fix beamCharge01 = 0;
    public Fix beamChargeRate01;

    public void Initialize(Player player, int abilityButton012)
    {
        // Resets the orb for a player: zero velocity, visible arrow, charging state and stop size.
        projectile.SetPlayerId(player.Id);
        body.velocity = Vec2.zero;
        arrow.enabled = true;
        state = OrbState.charging;
        prevScaleMod = Fix.One;
        ModifyScale(stopSize);

        hitbox.ManualInit();

        // Get selected inner orb position based on player selected button abilityButton012
        switch (abilityButton012)
        {
            case 0:
                innerLocalPos = innerLocalPos0;
                break;
            case 1:
                innerLocalPos = innerLocalPos1;
                break;
            default:
                innerLocalPos = innerLocalPos2;
                break;
        }

        // Child 0 is the arrow (see Awake) and child 1 is the inner circle; it is fetched here
        // because UpdateInnerCirclePos and updateColor both read it.
        innerCircle = transform.GetChild(1).GetComponent<SpriteRenderer>();
        UpdateInnerCirclePos();

        orbType = OrbType.orb;
        updateColor();
    }

    void UpdateInnerCirclePos()
    {
        // Scales the local offset by the transform's scale and adds the world position; rotation
        // is not applied, so the offset ignores the orb's direction.
        innerCircle.transform.position = innerLocalPos * (float)fixTrans.Scale + transform.position;
    }

    void ModifyScale(Fix scaleMod)
    {
        // Divides out the previous factor and applies the new one to the current scale. Example:
        // scale 2, previous factor 0.5 and new factor 1 give a hitbox scale of 4.
        Fix scaleModAbsolute = scaleMod * fixTrans.Scale / prevScaleMod;
        hitbox.Scale = scaleModAbsolute;
        prevScaleMod = scaleMod;
    }

    void updateColor()
    {
        spriteRen.color = orbTypeColors[(int)orbType];
        arrow.color = orbTypeColors[(int)orbType];
        innerCircle.color = orbTypeColors[(int)orbType];
    }

    public void SetDirection(Vec2 dir)
    {
        // A zero vector falls back to straight up so the transform's up direction is always
        // defined.
        if (dir == Vec2.zero) dir = Vec2.up;
        this.dir = dir;
        this.fixTrans.up = dir;
    }

    public void SetOrbType(OrbType type)
    {
        orbType = type;
        updateColor();
    }

    public override void Init() { }

    // Update the inner circle our visual postion to track our
    // actual simulated position
    void LateUpdate()
    {
        UpdateInnerCirclePos();
    }

    public override void UpdateSim(Fix SimDeltaTime)
    {
        // After Stop, framesUntilEnable is 1: the first tick decrements it to 0 and the second
        // re-enables the arrow. The countdown runs before the time-stop check, so it continues
        // while time is stopped.
        if (delayedEnable && framesUntilEnable <= 0)
        {
            arrow.enabled = true;
            delayedEnable = false;
        }
        framesUntilEnable--;

        if (GameTime.IsTimeStopped()) return;

        // Charging applies stopFriction01 and eases the scale factor toward stopSize by
        // scaleLerpFactor01 each tick; other states only get friction01.
        if (state == OrbState.charging)
        { // Pull towards holder
            body.velocity *= stopFriction01;
            ModifyScale(Fix.Lerp(prevScaleMod, stopSize, scaleLerpFactor01));
        }
        else
        { // Dampening childing
            body.velocity *= friction01;
        }

        if (isFiringBeam)
        {
            Fix exitScale = Fix.One;
            Fix beamTimeEnd = beamDuration;
            // Within the last exitScaleTime of the beam, maps elapsed time to 0..1 for the exit
            // curve. Example: beamDuration 2, exitScaleTime 0.5 and elapsed 1.75 give (0.5 - 0.25)
            // / 0.5 = 0.5.
            if (timeSinceBeamStart + exitScaleTime > beamTimeEnd && timeSinceBeamStart + exitScaleTime > beamTimeEnd)
            {
                Fix animTime = (exitScaleTime - (beamTimeEnd - timeSinceBeamStart)) / exitScaleTime;
                exitScale = exitScaleAnim.Evaluate(animTime);
            }

            // Rebuilt every tick. It starts just below the hitbox edge (radius plus 0.1), points
            // down, and carries the elapsed time and this orb's hierarchy number as its id.
            DetPhysics.BeamBody beamBody = new DetPhysics.BeamBody
            {
                ownerId = projectile.PlayerOwnerId,
                colors = beamColors,
                direction = Vec2.down,
                scale = Fix.One * exitScale,
                position = body.position + (Vec2.down * (hitbox.radius + new Fix(0.1))),
                distance = DetPhysics.Get().maxBeamDistance,
                timePassed = timeSinceBeamStart,
                id = HierarchyNumber,
            };
            // The beam is submitted only above the water line, except in space levels, where it is
            // always submitted.
            if (beamBody.position.y >= Constants.WATER_HEIGHT ||
            Constants.leveltype == LevelType.space)
            {
                DetPhysics.Get().AddBeamBody(beamBody);
            }
            timeSinceBeamStart += SimDeltaTime;
            // Once the duration passes, firing stops and the timer resets. beamCharge01 stays at
            // one, so the next ApplyBeam call restarts firing at once.
            if (timeSinceBeamStart > beamDuration)
            {
                isFiringBeam = false;
                timeSinceBeamStart = Fix.Zero;
            }
        }

        // This check comes after the time-stop return, so destruction waits until time runs again.
        if (bounces > maxBouncesBeforeSelfDestroy)
        {
            Updater.DestroyFix(gameObject);
        }
    }

    void Awake()
    {
        // Registers for UpdateSim ticks and caches sibling components; the arrow stays hidden
        // until Initialize.
        Updater.RegisterUpdatable(this);
        projectile = GetComponent<Projectile>();
        fixTrans = GetComponent<FixTransform>();
        hitbox = GetComponent<DPhysicsCircle>();
        body = GetComponent<BoplBody>();
        spriteRen = GetComponent<SpriteRenderer>();
        hitbox.RegisterCollisionCallback(this);
        arrow = transform.GetChild(0).GetComponent<SpriteRenderer>();
        arrow.enabled = false;
        shootQuantum = GetComponent<ShootQuantum>();
        shootScaleChanges = GetComponents<ShootScaleChange>();
        shootDuplicator = GetComponent<ShootDuplicator>();
    }

    // Find the object that was hit and return true if the it with the same hierarchy number was recenly hit
    bool ignoreCollision(int hierarchyNumber)
    {
        // Returns false, so the bounce counts, for a new collider or for one whose last counted
        // bounce was more than 20 ticks ago, and refreshes that collider's tick; otherwise it
        // returns true. Example: a first hit on tick 100 is stored, tick 110 is ignored, and tick
        // 121 counts and stores 121.
        int currentSimTick = Updater.SimulationTicks;

        bool objectFound = false;
        for (int i = 0; i < colliders.Length; i++)
        {
            objectFound |= colliders[i].hierarchyNumber == hierarchyNumber;
            if (colliders[i].hierarchyNumber == hierarchyNumber &&
                currentSimTick > colliders[i].simulationTickOfLastBounce + ticksBetweenBounces)
            {
                colliders[i].simulationTickOfLastBounce = currentSimTick;
                return false;
            }
        }

        if (!objectFound)
        {
            // A new collider takes the slot at the head, evicting the entry stored 30 insertions
            // earlier.
            colliders[ringBufferHead] = new HitObject { hierarchyNumber = hierarchyNumber, simulationTickOfLastBounce = currentSimTick };
            ringBufferHead = (ringBufferHead + 1) % ringBuffersize;
            return false;
        }

        return true;
    }

    void ICollisionCallback.OnCollide(CollisionInformation collision)
    {
        // The velocity change and player push happen on every contact except explosions and ropes;
        // only the type effect and the bounce count are gated by the cooldown.
        bool isWall = collision.layer == LayerMask.NameToLayer("wall");

        // Explosions / Ropes
        if (collision.layer == LayerMask.NameToLayer("Explosion") ||
        collision.layer == LayerMask.NameToLayer("Rope")) return;

        if (orbType == OrbType.orb)
        {
            AudioManager.Get().PlayWithRandomPitchVariation("spawnOrb", 0.2f);
        }

        // Get bonce vector
        if (isWall)
        {
            // Wall normals come from the wall's StickyRoundedRectangle at the contact point,
            // replacing the reported normal.
            collision.normal = collision.colliderPP.fixTrans.GetComponent<StickyRoundedRectangle>().currentNormal(collision.contactPoint);
        }

        if (isWall)
        {
            // Velocity is replaced, not added, so the orb leaves with wallAcc times the normal,
            // whatever its incoming velocity.
            body.velocity = wallAcc * collision.normal;
        }
        else
        {
            // For non-walls the normal points from the orb to the other collider's center, so
            // negating it sends the orb away.
            collision.normal = ((Vec2)collision.colliderPP.fixTrans.position - fixTrans.position).NormalizedSafe();
            body.velocity = -wallAcc * collision.normal;
        }

        // Push player away from the orb
        if (collision.layer == LayerMask.NameToLayer("Player"))
        {
            PlayerBody player = collision.colliderPP.fixTrans.GetComponent<PlayerBody>();
            if ((bool)player)
            {
                // A player is never a wall here, so the normal points from orb to player and the
                // force pushes the player away.
                player.AddForce(collision.normal * playerForce);
            }
        }

        Tools.Debug_DrawLine(collision.contactPoint, collision.contactPoint + body.velocity / 4L, Color.red, 4.0f);

        // Don't bounce off of proxies to often
        // Also the hitbox rendering rate on a physics simulation tick is incorrect so the 
        // collision point is sometimes one of a surface of the two colliders
        if (ignoreCollision(collision.colliderPP.hierarchyNumber))
        {
            return;
        }

        // Counted only after the cooldown passes; UpdateSim destroys the orb once this exceeds 30.
        bounces++;
        // A duplicator skips objects that are already duplicated within 20 ticks of its last
        // duplication, though the bounce above has already been counted.
        if (orbType == OrbType.duplicator && collision.colliderPP.fixTrans.IsDuplicated && simTicksAtLastDuplication + ticksBetweenBounces > Updater.SimulationTicks)
        {
            return;
        }

        switch (orbType)
        {
            case OrbType.blink:
                // Zero-length raycast info placed at the contact point, so the shooting effects
                // can be applied to a touch.
                RaycastInformation infoBlink = new RaycastInformation
                {
                    pp = collision.colliderPP,
                    farDist = (Fix)0.0,
                    farPos = collision.contactPoint,
                    layer = collision.layer,
                    nearDist = (Fix)0.0,
                    nearPos = collision.contactPoint
                };
                bool blink = true;
                shootQuantum.BlinkObject(infoBlink, collision.contactPoint, dir, dir, ref blink, projectile.PlayerOwnerId, true);
                shootQuantum.spawnRayCastEffect(collision.contactPoint, dir, 0f, true, collision.normal, false);

                AudioManager.Get().Play("laserShoot");
                break;
            case OrbType.grow:
                RaycastInformation infoGrow = new RaycastInformation
                {
                    pp = collision.colliderPP,
                    farDist = (Fix)0.0,
                    farPos = collision.contactPoint,
                    layer = collision.layer,
                    nearDist = (Fix)0.0,
                    nearPos = collision.contactPoint
                };
                bool grow = true;
                // Relies on the GetComponents order: the first ShootScaleChange serves grow orbs
                // and the second serves shrink orbs.
                ShootScaleChange growScale = shootScaleChanges[0];
                growScale.ApplyScaleChange(infoGrow, collision.contactPoint, dir, ref grow, projectile.PlayerOwnerId);
                growScale.spawnRayCastEffect(collision.contactPoint, dir, 0f, true, false);

                AudioManager.Get().Play("grow");
                AudioManager.Get().Play("shrink");
                break;
            case OrbType.shrink:
                RaycastInformation infoShrink = new RaycastInformation
                {
                    pp = collision.colliderPP,
                    farDist = (Fix)0.0,
                    farPos = collision.contactPoint,
                    layer = collision.layer,
                    nearDist = (Fix)0.0,
                    nearPos = collision.contactPoint
                };
                bool shrink = true;
                ShootScaleChange shrinkScale = shootScaleChanges[1];
                shrinkScale.ApplyScaleChange(infoShrink, collision.contactPoint, dir, ref shrink, projectile.PlayerOwnerId);
                shrinkScale.spawnRayCastEffect(collision.contactPoint, dir, 0f, true, false);

                AudioManager.Get().Play("shrink");
                break;
            case OrbType.duplicator:
                RaycastInformation infoDuplicate = new RaycastInformation
                {
                    pp = collision.colliderPP,
                    farDist = Fix.Zero,
                    farPos = collision.contactPoint,
                    layer = collision.layer,
                    nearDist = Fix.Zero,
                    nearPos = collision.contactPoint
                };
                bool success = true;
                if (collision.layer == LayerMask.NameToLayer("Player"))
                {
                    int hitPlayerId = collision.colliderPP.fixTrans.GetComponent<IPlayerIdHolder>().GetPlayerId();

                    // Prevent weird behaviour when the server simulates ticks after each other
                    // Since we dont know the client calc times the server doesnt know if
                    // it shout play the duplication effect or not
                    if (Updater.SimulationTicks < lastPlayerClonedTick + ticksBetweenBounces && lastPlayerClonedId == hitPlayerId)
                    {
                        return;
                    }
                    // Recorded only for players, so this per-player cooldown ignores duplications
                    // of other objects.
                    lastPlayerClonedId = hitPlayerId;
                    lastPlayerClonedTick = Updater.SimulationTicks;
                }
                // Stamped before the effect runs; it feeds the duplicated-object check near the
                // top of OnCollide.
                simTicksAtLastDuplication = Updater.SimulationTicks;
                shootDuplicator.ApplyDuplicationEffect(
                    infoDuplicate, 
                    collision.colliderPP.fixTrans.position,
                    collision.contactPoint, 
                    collision.colliderPP.fixTrans.gameObject, 
                    -collision.normal, 
                    fixTrans.position, 
                    collision.layer,
                    projectile.PlayerOwnerId, 
                    ref success,
                    true
                );
                shootDuplicator.spawnRayCastEffect(collision.contactPoint, collision.normal, 0.01f, true, false);

                AudioManager.Get().PlayRandomWithPrefix("beamSparks", 0.0f);
                break;
        }
    }

    // Release a new orb from a character
    public void Release(Vec2 dir)
    {
        // Launches along dir at speed (up if dir is zero), lets the projectile hurt its owner and
        // switches to travel size.
        if (dir == Vec2.zero) dir = Vec2.up;
        this.dir = dir;
        body.velocity = dir * speed;
        projectile.canHurtOwner = true;
        arrow.enabled = false;
        state = OrbState.released;
        ModifyScale(travelSize);
    }

    public void Stop()
    {
        // Back to charging, so UpdateSim damps the orb and eases it toward stopSize; the arrow
        // returns on the second following UpdateSim.
        state = OrbState.charging;
        arrow.enabled = false;
        delayedEnable = true;
        framesUntilEnable = 1;
    }

    public bool killsOnContact()
    {
        // Only the plain orb type returns true.
        return orbType == OrbType.orb;
    }

    public void ApplyBeam(DetPhysics.BeamBody beamBody)
    {
        // The first call converts the orb to a beam orb with the incoming beam's colors and
        // restarts charging.
        if (orbType != OrbType.beam)
        {
            beamCharge01 = Fix.Zero;
            orbType = OrbType.beam;
            isFiringBeam = false;
            beamColors = beamBody.colors;
            updateColor();
        }
        // Adds beamChargeRate01 times the fixed step per call; with a rate of 2, charge passes one
        // after 0.5 of summed steps, then clamps and starts firing.
        beamCharge01 += beamChargeRate01 * GameTime.FixedTimeStep;
        if (beamCharge01 > Fix.One)
        {
            beamCharge01 = Fix.One;
            isFiringBeam = true;
        }
    }
}
