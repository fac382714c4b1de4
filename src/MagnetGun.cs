/*
 * Runs a player ability that pulls objects in front of the player, grabs the nearest one and
 * throws it along the aim when the ability button is released. OnEnterAbility must run before
 * UpdateSim, because it assigns the player and playerInfo that every tick reads. The enter and
 * prepull animations then chain into the pulling state. Each simulation tick, UpdateSim updates
 * the aim, runs TryPullItems and TryPickupNearbyItems, keeps any held object at the fire point,
 * and calls Fire on release, which plays the exit animation that ends the ability. Every pickup
 * attempt adds a circle to the static parryHitboxes list. StaticUpdate then pushes apart and
 * pauses guns whose circles overlap, and clears the list.
 */
using UnityEngine;
using BoplFixedMath;
using System;
using System.Collections.Generic;

/// <summary>
/// Awake and OnEnterAbility both read the Ability through GetComponent, so this attribute makes
/// sure one is on the same object.
/// </summary>
[RequireComponent(typeof(Ability))]
public class MagnetGun : MonoUpdatable, IAbilityComponent
{
    /// <summary>
    /// Lerp factor used after firing, between the velocity before and after AirealMovement; 0.5
    /// keeps half of the air-control change.
    /// </summary>
    public Fix airealControlBlend = (Fix) 0.5f;
    /// <summary>
    /// Size of the recoil velocity set in Fire, pointing against the aim when airborne or against
    /// the ground normal when grounded.
    /// </summary>
    public Fix KnockBack = (Fix)  0.2;
    
    /// <summary>
    /// Last aim direction whose stick magnitude passed the dead zone, stored normalized;
    /// OnEnterAbility seeds it from the player's forwards vector.
    /// </summary>
    Vec2 inputVector = new Vec2(0, 1);

    /// <summary>
    /// Size of the force applied to the body when Parry runs in an interruptible state.
    /// </summary>
    public Fix parryPushStr;
    /// <summary>
    /// Cap on selfImposedVelocity magnitude applied each tick until the gun has fired.
    /// </summary>
    public Fix maxSlowMoSpeed = (Fix) 9f;

    /// <summary>
    /// Shared by every MagnetGun: TryPickupNearbyItems adds one circle per call, and StaticUpdate
    /// consumes and clears them.
    /// </summary>
    public static List<ParryHitbox> parryHitboxes = new List<ParryHitbox>();
    /// <summary>
    /// One result buffer of 100 entries, shared by all instances; each CollideBox or CircleCastAll
    /// call overwrites it, so its results are read before the next query.
    /// </summary>
    private static PhysicsParent[] hitBuffer = new PhysicsParent[100];

    /// <summary>
    /// Pairs a gun's pickup circle with the gun itself, so StaticUpdate can tell which guns to push
    /// when two circles touch.
    /// </summary>
    public struct ParryHitbox
    {
        public Circle circle;
        public MagnetGun magnetGunRef;
    }

    /// <summary>
    /// Flow: entering, then prepulling when the enter animation ends, then pulling when prepull
    /// ends or on an early pickup, then locked on pickup; paused after a parry, a timeout, a theft
    /// or an empty lock; exiting on fire.
    /// </summary>
    private MagnetState state = MagnetState.entering;

    //VISUALS
    public AnimationCurveFixed pullStrMultiplierCurve;
    /// <summary>
    /// Supplies the named animations "enter", "prepull", "idle", "exit", "magnet", "battery" and
    /// "magnetTOP".
    /// </summary>
    public AnimationData animData;
    /// <summary>
    /// Fire point offset in body space: x along body.right and y along body.up; OnScaleChanged
    /// multiplies it.
    /// </summary>
    public Vec2 FirepointOffset = new Vec2((Fix)1.4, (Fix)0.9);

    /// <summary>
    /// Instantiated once in Awake and reused for every use of the ability.
    /// </summary>
    public HeldMagnetParticle heldParticlePrefab;

    private PlayerInfo playerInfo;
    private Player player;
    private bool hasFired = false;
    private SpriteAnimator animator;
    private SpriteRenderer spriteRen;
    private PlayerBody body;
    private Ability ability;
    private PlayerPhysics physics;
    [System.NonSerialized]
    public DPhysicsBox hurtbox;
    private PlayerCollision playerCol;
    
    
    private HeldMagnetParticle heldParticle;
    private ParticleSystem particle_heldObject;
    private ParticleSystem particle_heldObject_child;
    /// <summary>
    /// X scale of the held particle's shape, captured once in Awake and later divided by a held
    /// black hole's scale.
    /// </summary>
    private float heldParticleShapeSize;
    
    /// <summary>
    /// Children 0, 1 and 2 of this transform supply these three renderers, in that order.
    /// </summary>
    private SpriteRenderer batteryRen;
    private SpriteRenderer magnetRen;
    private SpriteRenderer magnetTOPRen;


    //ITEM STUFF
    private Vec2 extraOffset = Vec2.zero;
    /// <summary>
    /// Added to the scale-based offset when a bounce ball on the Player layer is picked up.
    /// </summary>
    public Vec2 playerRockExtraOffset = Vec2.zero;
    /// <summary>
    /// Replaces the scale-based offset entirely when a boulder is picked up.
    /// </summary>
    public Vec2 boulderExtraOffset = Vec2.zero;

    /// <summary>
    /// Smoothed position of the held object; seeded from the object on pickup, then moved toward
    /// the fire point by UpdateHeldPosition.
    /// </summary>
    private Vec2 heldPosition;
    /// <summary>
    /// Fraction, from 0 to 1, of the gap between held position and fire point that is closed each
    /// tick.
    /// </summary>
    public Fix heldPosLerpFactor01;

    /// <summary>
    /// Velocity given to a held mine on release, on top of the FireForce push it also receives.
    /// </summary>
    public Fix FireForceMines;
    public Fix FireForce;
    /// <summary>
    /// Ragdoll launch force for a held player, multiplied by the fire direction.
    /// </summary>
    public Fix FireRagdollForce;
    public Fix FireBlackHoleForce;
    public Fix FireRockForce;
    /// <summary>
    /// Velocity set directly on a held missile; missiles get no AddForce.
    /// </summary>
    public Fix FireMissileForce;
    /// <summary>
    /// Overrides every other item force while a boulder is held.
    /// </summary>
    public Fix FireBoulderForce;
    public Fix ropedForceMul;

    /// <summary>
    /// Layers that the pull box in TryPullItems collects.
    /// </summary>
    public LayerMask onlyPull;
    /// <summary>
    /// Layers that the pickup circle in TryPickupNearbyItems collects.
    /// </summary>
    public LayerMask onlyPickup;
    /// <summary>
    /// Radius of the pickup circle before it is multiplied by the body's scale.
    /// </summary>
    public Fix pickupRadius;
    /// <summary>
    /// Compared against a squared distance, so it is in squared units; past it, a held item or
    /// spell is released back to pulling.
    /// </summary>
    public Fix maxLockDist;

    /// <summary>
    /// Multiplier on pull strength for projectiles and general objects closer than the fast-pull
    /// radius.
    /// </summary>
    public Fix closePullStrMul;
    /// <summary>
    /// Squared radius around the fire point; for example, 4 means a radius of 2.
    /// </summary>
    public Fix FastPullSqrRadius;
    /// <summary>
    /// Half-width of the pull box; values below 0.01 are raised to 0.01.
    /// </summary>
    public Fix pullWidth;
    public Fix pullStr;
    public Fix playerPullStr;
    public Fix projectilePullStr;
    public Fix wallPullStr;
    public Fix blackHolePullStr;
    /// <summary>
    /// Pull strength used instead of playerPullStr for players that carry a MachoThrow2.
    /// </summary>
    public Fix MachoSlimePullStr;
    /// <summary>
    /// Divides a grabbed object's velocity before it is added to the body as recoil.
    /// </summary>
    public Fix playerMass;
    /// <summary>
    /// Angular velocity set on an item when it is picked up.
    /// </summary>
    public Fix angVelOnLockedItem;

    /// <summary>
    /// Tick counters that pick sprite frames; they may go negative because SetSpriteFromAnim wraps
    /// them.
    /// </summary>
    private int batteryTicks = 0;
    private int magnetTicks = 0;

    private ParticleSystem idleSpark;

    /// <summary>
    /// Set only when the grabbed object on the Player layer is a BounceBall; while it is held, its
    /// activation timer is frozen.
    /// </summary>
    private BounceBall pickedupBounceBall = null;
    private BoplBody heldItem = null;
    /// <summary>
    /// Holds the grabbed player while heldItemState is player.
    /// </summary>
    private SlimeController heldItemSlimeController = null;
    private HeldItemType heldItemState = HeldItemType.nothing;
    private BlackHole heldBlackHole = null;
    /// <summary>
    /// Set alongside heldItem when the grabbed object is a boulder-tagged wall; it changes fire
    /// force, offset and grounding.
    /// </summary>
    private Boulder heldBoulder = null;


    /// <summary>
    /// Ragdoll time reapplied on a held player every tick, so it stays limp while held.
    /// </summary>
    public Fix smallRagdollDuration = (Fix) 0.1f;
    public Fix fireRagdollDuration = (Fix) 0.5f;
    public LayerMask wallmask;
    /// <summary>
    /// Scaled by the body's scale in RaycastForWalls: x moves the two side rays forward along the
    /// aim, and y spreads them sideways.
    /// </summary>
    public Vec2 raycastOffset = Vec2.zero;
    /// <summary>
    /// Time limit for pulling or locking before the gun pauses; it also scales the input to the
    /// pull-strength curve.
    /// </summary>
    public Fix maxPullDuration = (Fix) 1f;
    /// <summary>
    /// Accumulated in player time each tick; reset on entry and again on a successful pickup.
    /// </summary>
    private Fix timeSpentPulling = Fix.Zero;
    /// <summary>
    /// Curve value from the last pulling tick, read by Update to keep the drill loop playing.
    /// </summary>
    private Fix multiplierLastFrame = Fix.Zero;

    /// <summary>
    /// Paused shows the magnet but neither pulls nor holds; only releasing the button remains.
    /// </summary>
    public enum MagnetState
    {
        entering,
        prepulling,
        pulling,
        locked,
        paused,
        exiting
    }

    /// <summary>
    /// Says which field is live: item and spell use heldItem (plus heldBoulder), player uses
    /// heldItemSlimeController, and blackhole uses heldBlackHole.
    /// </summary>
    public enum HeldItemType
    {
        nothing,
        item,
        player,
        blackhole,
        spell
    }

    /// <summary>
    /// Compares each unordered pair once, since j starts after i. Overlapping pairs whose guns are
    /// both alive and enabled are pushed apart along the line between their bodies. For example,
    /// mg1 at (2,0) and mg2 at (0,0) give push (1,0), so mg1 is pushed toward +x and mg2 toward -x.
    /// </summary>
    public static void StaticUpdate()
    {
        for (int i = 0; i < parryHitboxes.Count; i++)
		{
			for (int j = i+1; j < parryHitboxes.Count; j++)
			{
				Circle circle1 = parryHitboxes[i].circle;
				Circle circle2 = parryHitboxes[j].circle;

                MagnetGun mg1 = parryHitboxes[i].magnetGunRef;
                MagnetGun mg2 = parryHitboxes[j].magnetGunRef;

                if (PhysTools.CollisionTest(circle1, circle2))
				{
                    // A circle can outlive its gun within a tick, so destroyed or disabled guns
                    // are skipped.
                    if (mg1 != null && !mg1.IsDestroyed && mg2 != null && !mg2.IsDestroyed && mg1.isActiveAndEnabled && mg2.isActiveAndEnabled)
                    {
                        Vec2 push = Vec2.NormalizedSafe(mg1.body.position - mg2.body.position);
                        mg1.Parry(push);
                        mg2.Parry(-push);
                    }
				}
			}
		}
        // Clearing here means each call sees only circles registered since the previous call.
        parryHitboxes.Clear();
    }

    /// <summary>
    /// Takes effect only in prepulling or pulling, so a gun that already locked, paused or fired is
    /// neither paused nor pushed.
    /// </summary>
    public void Parry(Vec2 direction)
    {
        if(state == MagnetState.prepulling || state == MagnetState.pulling)
        {
            enterPause();
            body.AddForce(direction*parryPushStr);
        }
    }

    public override void Init()
    {
    }

    /// <summary>
    /// Compounds on every call: scale 2 followed by scale 0.5 returns the offset to its starting
    /// value.
    /// </summary>
    public void OnScaleChanged(Fix scaleMultiplier)
    {
        FirepointOffset *= scaleMultiplier;
    }

    /// <summary>
    /// Caches components and the child renderers by fixed child index (0 battery, 1 magnet, 2
    /// magnetTOP, 3 idle spark). It spawns the held-object particle once at the spark's position
    /// and hides the magnet parts until pulling begins.
    /// </summary>
    void Awake()
    {
        Updater.RegisterUpdatable(this);
        animator = GetComponent<SpriteAnimator>();
        spriteRen = GetComponent<SpriteRenderer>();
        body = GetComponent<PlayerBody>();
        ability = GetComponent<Ability>();
        physics = GetComponent<PlayerPhysics>();
        hurtbox = GetComponent<DPhysicsBox>();
        playerCol = GetComponent<PlayerCollision>();

        batteryRen = transform.GetChild(0).GetComponent<SpriteRenderer>();
        magnetRen = transform.GetChild(1).GetComponent<SpriteRenderer>();
        magnetTOPRen = transform.GetChild(2).GetComponent<SpriteRenderer>();
        idleSpark = transform.GetChild(3).GetComponent<ParticleSystem>();

        heldParticle = Instantiate (heldParticlePrefab, idleSpark.transform.position, Quaternion.identity);
        particle_heldObject = heldParticle.particle;
        // Captured before any SetScale call, so it keeps the prefab's own shape size.
        heldParticleShapeSize = particle_heldObject.shape.scale.x;
        particle_heldObject_child = heldParticle.particle_child;

        magnetRen.enabled = false;
        batteryRen.enabled = false;
        magnetTOPRen.enabled = false;
    }

    /// <summary>
    /// Drives the held-object particles and the idle spark from the state and the held object's
    /// renderer; UpdateSim calls it only while time runs for this player.
    /// </summary>
    private void updateParticle(SpriteRenderer heldRenderer)
    {
        bool TimeIsStopped = GameTime.IsTimeStoppedFor(playerInfo.playerId);
        if (state == MagnetState.locked)
        {
            if (heldItemState == HeldItemType.blackhole)
            {
                if (heldBlackHole != null && !heldBlackHole.IsDestroyed) {
                    // Keeps the shape size divided by the black hole's scale; for example, a size
                    // of 2 with localScale 4 gives 0.5.
                    heldParticle.SetScale(heldParticleShapeSize/heldBlackHole.transform.localScale.x, 5);
                };
            }

            //idle spark stuff
            idleSpark.Stop();

            //held item stuff
            if(heldRenderer != null)
            {
                // ShapeModule is a struct accessor, but its property setters write straight
                // through to the particle system.
                ParticleSystem.ShapeModule sm = particle_heldObject.shape; 
                ParticleSystem.ShapeModule sm_child = particle_heldObject_child.shape; 
                sm.spriteRenderer = heldRenderer;
                sm_child.spriteRenderer = heldRenderer;
            }
        
            //play
            if (particle_heldObject.isPaused || particle_heldObject.isStopped || particle_heldObject.isPlaying == false)
            {
                // A held spell never starts the held-object particles.
                if(heldItemState == HeldItemType.spell) return;
                // A stopped or paused effect starts only while time runs; the branch below
                // re-issues Play on an already playing effect only while time is stopped.
                if (!TimeIsStopped){
                    particle_heldObject.Play();
                    particle_heldObject_child.Play();
                }
                
            }
            else if (TimeIsStopped)
            {
                particle_heldObject.Play();
                particle_heldObject_child.Play();
            }
        }
        else
        {
            if (state == MagnetState.exiting || state == MagnetState.paused)
            {
                // Exiting and paused fade the held effect out through DelayedStop and stop the
                // spark.
                heldParticle.DelayedStop();

                idleSpark.Stop();
            }
            else
            {
                // In entering, prepulling and pulling, the held effect is told to stop only when
                // it is not already playing.
                if (particle_heldObject.isPaused || particle_heldObject.isStopped || particle_heldObject.isPlaying == false)
                {
                    heldParticle.DelayedStop();
                }
            }
        }
    }

    /// <summary>
    /// Resets everything per use: it takes player info and materials, syncs physics, clears
    /// counters, held references and particles, and starts the enter animation, whose end calls
    /// enterPrePull.
    /// </summary>
    public void OnEnterAbility()
    {
        playerInfo = ability.GetPlayerInfo();
        // The Player found here supplies aim, buttons and the time id read by every UpdateSim.
        player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);
        spriteRen.material = playerInfo.playerMaterial;
        this.batteryRen.material = playerInfo.playerMaterial;
        this.magnetRen.material = playerInfo.playerMaterial;
        this.magnetTOPRen.material = playerInfo.playerMaterial;
        
        physics.SyncPhysicsTo(playerInfo);
        hurtbox.UpdatePhysicsPositions();
        body.rotation = Fix.Zero;
        body.externalVelocity = Vec2.zero;
        this.batteryTicks = 0;
        this.magnetTicks = 0;
        timeSpentPulling = Fix.Zero;
        heldParticle.reset();
        heldParticle.SetScale(1f,1f);
        idleSpark.Stop();

        state = MagnetState.entering;
        animator.beginAnimThenDoAction(animData.GetAnimation("enter"), enterPrePull);

        // Entering mid-air nearly floats the player: gravity drops to 0.03 and both velocities
        // keep a tenth, so (5,-10) becomes (0.5,-1).
        if (playerInfo.isGrounded == false)
        {
            physics.gravity_modifier = (Fix) 0.03f;
            body.selfImposedVelocity = playerInfo.selfImposedVelocity * (Fix)0.1f;
            body.externalVelocity = playerInfo.externalVelocity * (Fix)0.1f;
        }

        heldBoulder = null;
        heldItem = null;
        heldBlackHole = null;
        heldItem = null;
        heldItemSlimeController = null;
        // Seeding from the facing direction makes an immediate release fire the way the player
        // faces.
        inputVector = playerInfo.forwardsVector;
        magnetRen.enabled = false;
        batteryRen.enabled = false;
        magnetTOPRen.enabled = false;

        hasFired = false;

        body.rotation = (Fix) 0f;
        
        AudioManager.Get().Play("magnetEnter");
    }

    /// <summary>
    /// Runs as the enter animation's end callback and in turn queues enterPull at the end of the
    /// prepull animation.
    /// </summary>
    void enterPrePull()
    {
        state = MagnetState.prepulling;
        animator.beginAnimThenDoAction(animData.GetAnimation("prepull"), enterPull);
    }

    /// <summary>
    /// Also called directly when a pickup lands during prepulling, and when a held black hole has
    /// lost all its mass.
    /// </summary>
    void enterPull()
    {
        state = MagnetState.pulling;
        animator.beginAnimation(animData.GetAnimation("idle"));
        magnetRen.enabled = true;
        batteryRen.enabled = true;
        magnetTOPRen.enabled = true;
    }

    /// <summary>
    /// Sets heldItemState to nothing but leaves the held references as they are; after this,
    /// nothing positions or throws the previous object.
    /// </summary>
    void enterPause()
    {
        state = MagnetState.paused;
        heldItemState = HeldItemType.nothing;
        animator.beginAnimation(animData.GetAnimation("idle"));
        magnetRen.enabled = true;
        batteryRen.enabled = true;
        magnetTOPRen.enabled = true;
        idleSpark.Stop();
        AudioManager.Get().Play("magnetPause");
    }

    /// <summary>
    /// Copies position, velocities, ground attachment and sprite from the current physics into
    /// exitInfo after ungrounding. It clears the ignored collider so the player collides with the
    /// released object again, stops the particles and hands control back to the Ability.
    /// </summary>
    public void ExitAbility(AbilityExitInfo exitInfo)
    {
        body.rotation = Fix.Zero;
        physics.UnGround(true);
        exitInfo.groundedSpeed = physics.groundedSpeed;
        exitInfo.isGrounded = physics.IsGrounded();
        // Facing is taken from the last aim: x of 0 or more counts as right.
        exitInfo.isFacingRight = inputVector.x >= 0;
        exitInfo.position = body.position;
        exitInfo.selfImposedVelocity = body.selfImposedVelocity;
        exitInfo.externalVelocity = body.externalVelocity;
        exitInfo.currentlyAttachedGround = physics.getAttachedGround();
        exitInfo.lastSprite = spriteRen.sprite;
        exitInfo.groundedLocalPosition = physics.LocalPlatformPos;
        exitInfo.radius = physics.radius;
        playerCol.ignoredCollider[0] = null;
        heldParticle.DelayedStop();
        idleSpark.Stop();

        ability.ExitAbility(exitInfo);
    }

    /// <summary>
    /// Editor-only drawing of the fire point, the pickup radius scaled by the transform's x scale,
    /// and the fast-pull radius as the square root of its squared value.
    /// </summary>
    void OnDrawGizmos()
    {
        Vector2 firepoint = transform.position + (float)(FirepointOffset.y + extraOffset.y)*transform.up + (float)(FirepointOffset.x + extraOffset.x)*transform.right;
        Gizmos.DrawWireSphere(firepoint, 0.3f);
        Gizmos.DrawWireSphere(firepoint, (float)pickupRadius*transform.localScale.x);

        Gizmos.DrawWireSphere(firepoint, Mathf.Sqrt((float)FastPullSqrRadius));
    }

    /// <summary>
    /// For example, with offset (1.4, 0.9), no extra offset, the body at the origin, up (0,1) and
    /// right (1,0), the fire point is (1.4, 0.9).
    /// </summary>
    Vec2 CurrentFirePoint()
    {
        return body.position + (FirepointOffset.y + extraOffset.y) * body.up + (FirepointOffset.x + extraOffset.x) * body.right;
    }

    /// <summary>
    /// End callback of the exit animation; it hands a default AbilityExitInfo to ExitAbility, which
    /// fills it in.
    /// </summary>
    void EmptyExitAbility()
	{
		this.playerCol.ignoredCollider[0] = null;
		this.ExitAbility(default(AbilityExitInfo));
	}

    /// <summary>
    /// Sets hasFired first, so the release check in UpdateSim does not fire again and a later
    /// landing ends the ability. Shoot runs before state becomes exiting, so a locked gun still
    /// throws its object.
    /// </summary>
    void Fire(Vec2 inputVector)
    {
        hasFired = true;

        animator.beginAnimThenDoAction(animData.GetAnimation("exit"), EmptyExitAbility);
        var normal = new Vec2(-inputVector.y, inputVector.x);
        // Body up is the aim rotated a quarter turn counterclockwise: aim (1,0) gives up (0,1).
        body.up = normal;

        Vec2 fp = CurrentFirePoint();

        inputVector = Vec2.NormalizedSafe(inputVector);
        Shoot(inputVector);
        physics.gravity_modifier = Fix.One;

        if (physics.IsGrounded())
        {
            // When grounded, recoil points against the attached ground's normal at the body and
            // the player is ungrounded; in the air it points against the aim, so aim (0,1) with
            // KnockBack 0.2 gives (0,-0.2).
            body.selfImposedVelocity = - physics.getAttachedGround().currentNormal(body) * KnockBack;
            physics.UnGround(true);
        }
        else
        {
            body.selfImposedVelocity = - inputVector * KnockBack;
        }
        state = MagnetState.exiting;
        
    }

    /// <summary>
    /// Does anything only while locked, and switches to exiting first. It picks a force per held
    /// type and clears the reference to whatever was thrown.
    /// </summary>
    void Shoot(Vec2 dir)
    {
        if (state == MagnetState.locked)
        {
            state = MagnetState.exiting;
            switch (heldItemState)
            {
                case HeldItemType.nothing:
                    break;
                case HeldItemType.item:
                case HeldItemType.spell:
                    // Base FireForce is doubled on the Projectile layer, replaced by FireRockForce
                    // on the Player layer and multiplied by Scale on the spell layer; so FireForce
                    // 10 on a projectile becomes 20.
                    Fix fireForce = FireForce;
                    if (heldItem.gameObject.layer == LayerMask.NameToLayer("Projectile"))
                    {
                        fireForce *= 2;
                    }
                    else if (heldItem.gameObject.layer == LayerMask.NameToLayer("Player"))
                    {
                        fireForce = FireRockForce;
                    }
                    else if (heldItem.gameObject.layer == LayerMask.NameToLayer("spell"))
                    {
                        fireForce *= heldItem.Scale;
                    }
                    else
                    {
                        //special items
                        Missile m = heldItem.GetComponent<Missile>();
                        if (m)
                        {
                            // A missile gets its orientation and velocity replaced outright and
                            // returns early, skipping the AddForce below.
                            heldItem.up = dir;
                            heldItem.velocity = FireMissileForce * dir;
                            heldItem = null;
                            pickedupBounceBall = null;
                            return;
                        }
                        else if (heldItem.GetComponent<Mine>())
                        {
                            // A mine gets its velocity set here and still falls through to the
                            // FireForce push below.
                            heldItem.velocity = FireForceMines * dir;
                        }
                    }

                    // A held boulder overrides whichever force was chosen above.
                    if (heldBoulder)
                    {
                        fireForce = FireBoulderForce;
                    }

                    heldItem.AddForce(fireForce * dir);
                    heldItem = null;
                    pickedupBounceBall = null;
                    break;
                case HeldItemType.player:
                    Vec2 ragDollForce = FireRagdollForce * dir;
                    // A roped player thrown with an upward part gets a tenth of a second of rope
                    // air time before the ragdoll launch.
                    if(heldItemSlimeController.body.ropeBody != null && ragDollForce.y > 0)
                    {
                        heldItemSlimeController.body.ropeBody.SetTimeInAir(Fix.One/10, heldItemSlimeController.body.topAttachment);
                    }

                    heldItemSlimeController.ApplyRagDoll(fireRagdollDuration, ragDollForce, true);
                    // Runs the thrown player's velocity-based raycasts once right away, using the
                    // standard fixed step.
                    heldItemSlimeController?.playerPhysics.VelocityBasedRaycasts(true, Updater.standardFixedDeltaTime);
                    heldItemSlimeController = null;
                    break;
                case HeldItemType.blackhole:
                    // The black hole's force is multiplied by its own mass.
                    heldBlackHole.AddForce(heldBlackHole.GetMass() * FireBlackHoleForce * dir);
                    heldBlackHole = null;
                    break;
            }
        }
    }

    /// <summary>
    /// Returns true if something is pulled
    /// </summary>
    /// <returns></returns>
    bool TryPullItems()
    {
        Fix pullMul = pullStrMultiplierCurve.Evaluate(timeSpentPulling/maxPullDuration);

        Vec2 fp = CurrentFirePoint();
        DetPhysics detPhysics = DetPhysics.Get();

        Fix rayDist = (Fix) 1000f;
        Fix boxWidth = pullWidth;

        Vec2 dir = Vec2.NormalizedSafe(inputVector);
        RaycastInformation hit = detPhysics.RaycastToClosestRoundedRect(fp, dir, (Fix) 10000f);
        if (hit)
        {
            // The box's half-length is half the distance to the nearest rounded rect along the
            // aim, so the box reaches exactly to that wall; a hit at 8 gives a half-length of 4
            // covering 0 to 8.
            rayDist = hit.nearDist/(Fix)2;
        }
        Tools.Debug_DrawLine_fu(fp,hit.nearPos,Color.green);

        // Both half-extents are kept at 0.01 or more, because their reciprocals fill
        // inverseExtents.
        rayDist = Fix.Max(rayDist, (Fix) 0.01);
        boxWidth = Fix.Max(boxWidth, (Fix) 0.01);

        Box rayBox = new Box();
        rayBox.center = fp;
        rayBox.right = dir * rayDist;
        rayBox.up = Vec2.MulByI(dir) * boxWidth;
        rayBox.inverseExtents = new Vec2(Fix.One/rayDist, Fix.One/boxWidth);
        // Shifts the box forward by one half-length, so its back edge sits at the fire point
        // instead of being centred on it.
        rayBox.center += rayBox.right;
        int hits = detPhysics.CollideBox(rayBox, ref hitBuffer, onlyPull);

        bool pulledSomething = false;

        for (int i = 0; i < hits; i++)
        {
            Vec2 pos = hitBuffer[i].fixTrans.position;
            // Distance is measured against the world fire point fp.
            Fix sqrDist = Vec2.SqrMagnitude(pos - fp);
            Fix pullStrLocal = pullMul;

            // Projectiles are pulled toward the player, against the aim, and harder inside the
            // fast-pull radius.
            if(hitBuffer[i].fixTrans.gameObject.layer == LayerMask.NameToLayer("Projectile"))
            {
                if (sqrDist < FastPullSqrRadius)
                {
                    pullStrLocal *= closePullStrMul;
                }

                BoplBody b = hitBuffer[i].fixTrans.GetComponent<BoplBody>();
                if (b)
                {
                    b.AddForce(-projectilePullStr*pullStrLocal*dir);
                }

            }
            else if(hitBuffer[i].fixTrans.gameObject.layer == LayerMask.NameToLayer("wall"))
            {
                // The platform the player stands on is skipped, so it is not tugged and is not
                // counted as pulled.
                if(physics.IsGrounded() && physics.getAttachedGround().HierarchyNumber == hitBuffer[i].fixTrans.GetComponent<StickyRoundedRectangle>().HierarchyNumber)
                {
                    continue;
                }

                Vec2 diff = (pos - body.position);
                // Projects the wall's position onto the aim line through the body; body (0,0), aim
                // (1,0) and wall at (5,3) give (5,0), the point where the pull is applied.
                Vec2 closestPoint = body.position + Vec2.Dot(diff, dir) * dir; ;
                Tools.Debug_DrawPos_fu(closestPoint,Color.red);
                

                hitBuffer[i].fixTrans.GetComponent<BoplBody>().AddForceAtPosition(-wallPullStr*pullStrLocal*dir, closestPoint);
            }
            else if(hitBuffer[i].fixTrans.gameObject.layer == LayerMask.NameToLayer("RigidBodyAffector"))
            {
                BlackHole blackHole = hitBuffer[i].fixTrans.GetComponent<BlackHole>();
                if (blackHole)
                {
                    // Black holes use a flat strength with no curve multiplier.
                    blackHole.AddForce(-blackHolePullStr*dir);
                }
            }
            else
            {
                if (sqrDist < FastPullSqrRadius)
                {
                    pullStrLocal *= closePullStrMul;
                }

                BoplBody bo = hitBuffer[i].fixTrans.GetComponent<BoplBody>();
                if (bo)
                {
                    bo.AddForce(-pullStr*pullStrLocal*dir);
                }
                else
                {
                    // Bodies without a BoplBody are pulled by changing their PlayerBody
                    // externalVelocity directly.
                    PlayerBody b = hitBuffer[i].fixTrans.GetComponent<PlayerBody>();
                    MachoThrow2 machoThrow = hitBuffer[i].fixTrans.GetComponent<MachoThrow2>();
                    if(b != null)
                    {
                        if(machoThrow != null)
                        {
                            b.externalVelocity -= MachoSlimePullStr * pullStrLocal * dir;
                        }
                        else
                        {
                            b.externalVelocity -= playerPullStr * pullStrLocal * dir;
                        }
                    }
                }
            }
            // Any overlap found by the box counts, even one with no matching component; only the
            // skipped own platform does not.
            pulledSomething = true;
        }

        return pulledSomething;
    }

    /// <summary>
    /// PICK UP THE CLOSEST ITEM - returns true if successfull
    /// </summary>
    bool TryPickupNearbyItems()
    {
        Vec2 fp = CurrentFirePoint();
        DetPhysics detPhysics = DetPhysics.Get();
        // The gun's own hurtbox is switched off only for the duration of the cast.
        hurtbox.enabled = false;
        int hits = detPhysics.CircleCastAll(fp, pickupRadius * body.fixtrans.Scale, onlyPickup, ref hitBuffer);
        hurtbox.enabled = true;

        Fix dist = Fix.MaxValue;
        int index = -1;
        parryHitboxes.Add(new ParryHitbox { circle = new Circle { center = fp, radius = pickupRadius * body.fixtrans.Scale }, magnetGunRef = this });
        for (int i = 0; i < hits; i++)
        {
            // Skips entries that are null, destroyed or inactive, walls not tagged boulder, and
            // players that have not spawned yet.
            if (hitBuffer[i].fixTrans == null || hitBuffer[i].fixTrans.IsDestroyed || hitBuffer[i].fixTrans.gameObject.activeSelf == false)
            {
                continue;
            }
            if (hitBuffer[i].fixTrans.gameObject.layer == LayerMask.NameToLayer("wall") && !hitBuffer[i].fixTrans.CompareTag("boulder"))
            {
                continue;
            }

            //Player that has not spawned
            if (hitBuffer[i].fixTrans.gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                SlimeController sc = hitBuffer[i].fixTrans.GetComponent<SlimeController>();
                if (sc != null && !sc.IsDestroyed)
                {
                    if (sc.HasSpawned == false) continue;
                }
            }

            // The nearest object is chosen by squared distance from the fire point; on a tie the
            // strict comparison keeps the earlier entry.
            Fix newDist = Vec2.SqrMagnitude(hitBuffer[i].fixTrans.position - fp);
            if (newDist < dist)
            {
                dist = newDist;
                index = i;
            }
        }

        if (index != -1)
        {
            // Larger objects are held further out: scale 2 adds 1.5 along right, while scales of 1
            // or less add nothing.
            extraOffset = Vec2.right * (Fix)1.5 * (Fix.Max(hitBuffer[index].fixTrans.Scale, Fix.One) - Fix.One);
            heldBoulder = null;
            // An early grab skips the rest of prepull so the magnet parts appear; the caller sets
            // locked afterwards.
            if (state == MagnetState.prepulling)
            {
                enterPull();
            }
            // Black holes are never put into the ignored-collider slot; every other grabbed object
            // is, so the player does not collide with it.
            if(hitBuffer[index].fixTrans.gameObject.layer != LayerMask.NameToLayer("RigidBodyAffector"))
            {
                playerCol.ignoredCollider[0] = hitBuffer[index].fixTrans.GetComponent<IPhysicsCollider>();
            }

            if (hitBuffer[index].fixTrans.gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                pickedupBounceBall = hitBuffer[index].fixTrans.GetComponent<BounceBall>();
                if(pickedupBounceBall != null && !pickedupBounceBall.IsDestroyed)
                {
                    extraOffset += playerRockExtraOffset;

                    heldItem = hitBuffer[index].fixTrans.GetComponent<BoplBody>();
                    heldItemState = HeldItemType.item;

                    if (heldItem != null && !heldItem.IsDestroyed)
                    {
                        heldItem.angularVelocity = angVelOnLockedItem;
                        // Recoil from a grabbed bounce ball or boulder uses velocity divided by
                        // 35, not by playerMass.
                        body.AddForce(heldItem.velocity / (Fix)35);

                        if (heldItem.magnetGunHolder != null && !heldItem.magnetGunHolder.IsDestroyed)
                        {
                            // Taking an object from another gun pauses that gun through
                            // OnItemWasStolen.
                            heldItem.magnetGunHolder.OnItemWasStolen();
                        }
                        fp = CurrentFirePoint();
                        heldPosition = heldItem.position;
                    }
                    else
                    {
                        heldItemState = HeldItemType.nothing;
                        return false;
                    }
                }
                else
                {
                    
                    AbilityMonoBehaviour abilityMono = hitBuffer[index].fixTrans.GetComponent<AbilityMonoBehaviour>();
                    heldItemSlimeController = abilityMono?.GetSlimeController();

                    // A player using an ability is forced out of it: their velocity becomes
                    // recoil, and they leave at this fire point with zero velocity, ungrounded.
                    if (abilityMono)
                    {
                        PlayerBody lockedBody = abilityMono.GetComponent<PlayerBody>();
                        Vec2 lockedVelocity = lockedBody != null ? lockedBody.Velocity : Vec2.zero;
                        body.AddForce(lockedVelocity / playerMass);

                        AbilityExitInfo exitInfo = new AbilityExitInfo
                        {
                            justlanded = false,
                            groundedSpeed = Fix.Zero,
                            isGrounded = false,
                            isFacingRight = true,
                            position = CurrentFirePoint(),
                            externalVelocity = Vec2.zero,
                            selfImposedVelocity = Vec2.zero,
                            currentlyAttachedGround = null,
                            lastSprite = null,
                            groundedLocalPosition = Fix.Zero
                        };
                        playerCol.ignoredCollider[0] = null;
                        abilityMono.GetComponent<IAbilityComponent>().ExitAbility(exitInfo);
                    }
                    else
                    {
                        heldItemSlimeController = hitBuffer[index].fixTrans.GetComponent<SlimeController>();
                        body.AddForce(heldItemSlimeController.body.Velocity / playerMass);
                    }

                    heldPosition = heldItemSlimeController.body.position;
                    // The grabbed player is ungrounded, has their next physics update skipped and
                    // is put in a short ragdoll linked to this gun.
                    heldItemSlimeController.MagnetSteal(this);
                    heldItemSlimeController.playerPhysics.UnGround(true, true);
                    heldItemSlimeController.playerPhysics.skipNextUpdate = true;

                    heldItemSlimeController.ApplyRagDoll(smallRagdollDuration, Vec2.zero, false, true, this);
                    heldItemState = HeldItemType.player;
                }
            }
            else if (hitBuffer[index].fixTrans.gameObject.layer == LayerMask.NameToLayer("RigidBodyAffector"))
            {
                BlackHole blackHole = hitBuffer[index].fixTrans.GetComponent<BlackHole>();
                // A black hole with no mass left is refused, and the pickup reports failure.
                if(blackHole && !blackHole.IsDestroyed && blackHole.GetMass() > 0)
                {
                    heldItemState = HeldItemType.blackhole;

                    heldBlackHole = blackHole;
                    heldBlackHole.magnetGunHolder?.OnItemWasStolen();
                    heldBlackHole.magnetGunHolder = this;
                    heldBlackHole.Hold(this, 3);
                    heldPosition = blackHole.dCircle.position;
                    body.AddForce(blackHole.dCircle.velocity / playerMass);
                }
                else
                {
                    heldItemState = HeldItemType.nothing;
                    return false;
                }
            }
            else
            {
                heldItem = hitBuffer[index].fixTrans.GetComponent<BoplBody>();
                // A boulder-tagged wall replaces the scale-based offset with boulderExtraOffset
                // and uses the divide-by-35 recoil.
                if (hitBuffer[index].fixTrans.gameObject.layer == LayerMask.NameToLayer("wall") && hitBuffer[index].fixTrans.CompareTag("boulder"))
                {
                    heldBoulder = hitBuffer[index].fixTrans.GetComponent<Boulder>();
                    extraOffset = boulderExtraOffset;
                    body.AddForce(heldItem.velocity / (Fix)35);
                }
                else
                {
                    body.AddForce(heldItem.velocity / playerMass);
                }
                if(hitBuffer[index].fixTrans.gameObject.layer == LayerMask.NameToLayer("spell"))
                {
                    heldItemState = HeldItemType.spell;
                }
                else
                {
                    heldItemState = HeldItemType.item;
                }
                
                
                if (heldItem != null && !heldItem.IsDestroyed)
                {
                    if (heldItem.magnetGunHolder != null && !heldItem.magnetGunHolder.IsDestroyed)
					{
						heldItem.magnetGunHolder.OnItemWasStolen();
					}
                    heldPosition = heldItem.position;
                    heldItem.angularVelocity = angVelOnLockedItem;
                    // Objects on the weapon layer are held with the third Hold argument set to
                    // false.
                    if(heldItem.gameObject.layer == LayerMask.NameToLayer("weapon"))
                    {
                        heldItem.Hold(3, this, false);
                    }
                    else
                    {
                        heldItem.Hold(3, this);
                    }

                    // When the player stands on the boulder being grabbed, they are ungrounded so
                    // the boulder is no longer their ground.
                    StickyRoundedRectangle rect = physics.getAttachedGround();
                    if (physics.IsGrounded() && rect != null && heldBoulder != null && !heldBoulder.IsDestroyed)
                    {
                        heldBoulder.Hold();
                        if (rect.HierarchyNumber == heldBoulder.GetComponent<StickyRoundedRectangle>().HierarchyNumber)
                        {
                            physics.UnGround(true, true);
                        }
                    }
                }
                else
                {
                    heldItemState = HeldItemType.nothing;
                    return false;
                }
            }

            idleSpark.Play();
            return true;
        }

        heldItemState = HeldItemType.nothing;
        return false;
    }

    /// <summary>
    /// Called on the previous holder when its object is taken; a gun that has already fired is left
    /// alone.
    /// </summary>
    public void OnItemWasStolen()
	{
        if(state != MagnetState.exiting)
        {
            enterPause();
        }
	}

    /// <summary>
    /// Sums all frame durations and wraps ticks into that range, moving negatives up because C# %
    /// keeps the sign. It then walks frames until the ticks run out. Durations [2,3] and ticks -1
    /// wrap to 4: two ticks use up frame 0, two more fall in frame 1, and frame 1's sprite is
    /// shown.
    /// </summary>
    void SetSpriteFromAnim(SpriteFrame[] anim, SpriteRenderer spriteRen, int ticks)
    {
        int total = 0;
        for (int i = 0; i < anim.Length; i++)
        {
            total += anim[i].frameDuration;
        }

        ticks = ticks % total;
        if (ticks < 0)
        {
            ticks = total + ticks;
        }

        int aninum = 0;
        int c = anim[aninum].frameDuration;


        while (ticks > 0)
        {
            // Zero-length frames are stepped over without using up a tick.
            if (c == 0)
            {
                aninum++;
                c += anim[aninum].frameDuration;
            }
            else
            {
                c--;
                ticks--;
            }
            if (c == 0)
            {
                aninum++;
                c += anim[aninum].frameDuration;
            }
        }
        spriteRen.sprite = anim[aninum].sprite;
    }

    /// <summary>
    /// Tints the magnet parts to the body sprite's color and sets their frames from the tick
    /// counters. In paused the first branch hides them and stops the spark, and a later branch
    /// turns them back on, so a paused magnet shows without the spark.
    /// </summary>
    void UpdateMagnetBatteryVisual()
    {
        if (state == MagnetState.entering || state == MagnetState.exiting || state == MagnetState.prepulling || state == MagnetState.paused)
        {
            batteryRen.enabled = false;
            magnetRen.enabled = false;
            magnetTOPRen.enabled = false;

            if (idleSpark.isPlaying)
            {
                idleSpark.Stop();
            }
        }
        else
        {
            if (idleSpark.isStopped || idleSpark.isPaused)
            {
                idleSpark.Play();
            }
        }

        Color color = spriteRen.color;
        batteryRen.color = color;
        magnetRen.color = color;
        magnetTOPRen.color = color;

        if (state == MagnetState.pulling)
        {
            batteryRen.enabled = true;
            magnetRen.enabled = true;
            magnetTOPRen.enabled = true;

            SpriteFrame[] magnetAnim = animData.GetAnimation("magnet");
            SpriteFrame[] batteryAnim = animData.GetAnimation("battery");

            // magnetTOP reads the same counter as magnet, so the two layers stay on matching
            // frames.
            SetSpriteFromAnim(magnetAnim, magnetRen, magnetTicks);
            SetSpriteFromAnim(batteryAnim, batteryRen, batteryTicks);

            SpriteFrame[] magnetTOPAnim = animData.GetAnimation("magnetTOP");
            SetSpriteFromAnim(magnetTOPAnim, magnetTOPRen, magnetTicks);
        }
        else if (state == MagnetState.locked)
        {
            batteryRen.enabled = true;
            magnetRen.enabled = true;
            magnetTOPRen.enabled = true;

            SpriteFrame[] magnetAnim = animData.GetAnimation("magnet");
            SpriteFrame[] batteryAnim = animData.GetAnimation("battery");

            SetSpriteFromAnim(magnetAnim, magnetRen, magnetTicks);
            SetSpriteFromAnim(batteryAnim, batteryRen, batteryTicks);

            SpriteFrame[] magnetTOPAnim = animData.GetAnimation("magnetTOP");
            SetSpriteFromAnim(magnetTOPAnim, magnetTOPRen, magnetTicks);
        }
        else if(state == MagnetState.paused)
        {
            batteryRen.enabled = true;
            magnetRen.enabled = true;
            magnetTOPRen.enabled = true;

            SpriteFrame[] magnetAnim = animData.GetAnimation("magnet");
            SpriteFrame[] batteryAnim = animData.GetAnimation("battery");

            SetSpriteFromAnim(magnetAnim, magnetRen, magnetTicks);
            SetSpriteFromAnim(batteryAnim, batteryRen, batteryTicks);

            SpriteFrame[] magnetTOPAnim = animData.GetAnimation("magnetTOP");
            SetSpriteFromAnim(magnetTOPAnim, magnetTOPRen, magnetTicks);
        }
    }

	/// <summary>
	/// Runs the drop check; for a held player, it snaps them back to the fire point if they
	/// grounded and pins their rope end to the held position. A bottom attachment on a 10-segment
	/// rope pins segment 9.
	/// </summary>
	public override void LateUpdateSim(Fix SimDeltaTime)
	{
        nullItemTypeIfDropped();
        if (state == MagnetState.locked)
		{	
            switch (heldItemState)
            {
                case HeldItemType.nothing:
                    break;
                case HeldItemType.item:
                    break;
                case HeldItemType.player:
                    if(heldItemSlimeController.playerPhysics.IsGrounded())
                    {
                        heldItemSlimeController.playerPhysics.UnGround(false, false);
                        heldItemSlimeController.body.position = CurrentFirePoint();
                    }
                    RopeBody ropeBody = heldItemSlimeController.body.ropeBody;
                    if(ropeBody != null && ropeBody.enabled == true)
                    {
                        int index = heldItemSlimeController.body.topAttachment ? 0: ropeBody.segmentCount-1; 
                        ropeBody.segment[index] = heldPosition;
                    }
                    break;
                case HeldItemType.blackhole:
                    break;
                case HeldItemType.spell:
                    break;
            }
        }
    }

    /// <summary>
    /// Clears the held reference, the boulder reference when relevant, and the type, and fades the
    /// particles when the held object is gone, destroyed or inactive; it only acts while locked.
    /// UpdateSim calls it just before its switch, so a lost object reaches the nothing case and
    /// pauses the gun.
    /// </summary>
    private void nullItemTypeIfDropped()
    {
        if (state == MagnetState.locked)
        {	
            switch (heldItemState)
            {
                case HeldItemType.nothing:
                    break;
                case HeldItemType.item:
                case HeldItemType.spell:
                    if (heldItem == null || heldItem.IsDestroyed || heldItem.gameObject.activeInHierarchy == false)
                    {
                        heldItem = null;
                        heldBoulder = null;
                        heldItemState = HeldItemType.nothing;
                        heldParticle.DelayedStop();
                        heldParticle.SetRenderer(null);
                        heldParticle.Update();
                    }
                    break;
                case HeldItemType.player:
                    if (heldItemSlimeController == null || heldItemSlimeController.IsDestroyed ||  heldItemSlimeController.gameObject.activeInHierarchy == false)
                    {
                        heldItemSlimeController = null;
                        heldItemState = HeldItemType.nothing;
                        heldParticle.DelayedStop();
                        heldParticle.SetRenderer(null);
                        heldParticle.Update();
                    }
                    break;
                case HeldItemType.blackhole:
                    if (heldBlackHole == null || heldBlackHole.IsDestroyed || heldBlackHole.gameObject.activeInHierarchy == false)
                    {
                        heldBlackHole = null;
                        heldItemState = HeldItemType.nothing;
                        heldParticle.DelayedStop();
                        heldParticle.SetRenderer(null);
                        heldParticle.Update();
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Returns the smaller of the requested distance and the distance to the nearest rounded rect
    /// along the direction; 3 with a hit at 2 returns 2.
    /// </summary>
    Fix interpolationWallRaycast(Vec2 origin, Vec2 dir, Fix distance)
    {
        RaycastInformation hit = DetPhysics.Get().RaycastToClosestRoundedRect(origin, dir, (Fix) 1000f);
        Tools.Debug_DrawLine_fu(origin,hit.nearPos,Color.red);
        if (hit && hit.nearDist < distance)
        {
            return hit.nearDist;
        }
        return distance;
    }

    /// <summary>
    /// returns the fire point, pulled back in front of walls to avoid the item sticking through
    /// </summary>
    Vec2 RaycastForWalls(Vec2 dir, Vec2 fp)
    {
        Fix firepointOffsetX = extraOffset.x + FirepointOffset.x;

        Fix nearestDist = firepointOffsetX;
        Fix maxDist = firepointOffsetX + (Fix) 1000f;

        Vec2 firepoint = fp - body.right * firepointOffsetX;
        Tools.Debug_DrawPos_fu(firepoint,Color.yellow);

        Vec2 scaledRaycastOffset = body.fixtrans.Scale * raycastOffset;

        Vec2 topFirepoint = firepoint + dir * scaledRaycastOffset.x + Vec2.MulByI(dir) * scaledRaycastOffset.y;
        Vec2 bottomFirepoint = firepoint + dir * scaledRaycastOffset.x + Vec2.MulByNegI(dir) * scaledRaycastOffset.y;

        DetPhysics det = DetPhysics.Get();
        RaycastInformation hit = det.RaycastToClosestRoundedRect(body.position, dir, maxDist);
        RaycastInformation hitTop = det.RaycastToClosestRoundedRect(topFirepoint, dir, maxDist);
        RaycastInformation hitBot = det.RaycastToClosestRoundedRect(bottomFirepoint, dir, maxDist);
        Tools.Debug_DrawLine_fu(firepoint,hit.nearPos,Color.red);
        Tools.Debug_DrawLine_fu(topFirepoint,hitTop.nearPos,Color.green);
        Tools.Debug_DrawLine_fu(bottomFirepoint,hitBot.nearPos,Color.blue);

        if (hitTop)
        {
            hitTop.nearDist += scaledRaycastOffset.x;
        }
        if (hitBot)
        {
            hitBot.nearDist += scaledRaycastOffset.x;
        }

        if (hit)
        {
            nearestDist = hit.nearDist;
        }

        if (hitTop && hitBot)
        {
            nearestDist = Fix.Min(Fix.Max(hitTop.nearDist, hitBot.nearDist), hit.nearDist);
        }
        
        if (nearestDist < firepointOffsetX)
        {
            fp = firepoint + nearestDist*inputVector;
        }

        return fp;
    }

    /// <summary>
    /// Straight-line variant: lerps heldPosition toward the fire point and writes it onto heldItem.
    /// </summary>
    void UpdateHeldPosition_old(Vec2 firepoint)
    {
        heldPosition = Vec2.Lerp(heldPosition, firepoint, heldPosLerpFactor01);
        heldItem.position = heldPosition;
    }

    /// <summary>
    /// Interpolates in polar form around the body: the distance is lerped and the direction
    /// slerped, so the object swings around the player. With the object 2 above, the fire point 1.4
    /// to the right and a factor of 0.5, it goes to distance 1.7 at 45 degrees.
    /// </summary>
    void UpdateHeldPosition(Vec2 firepoint, bool raycastWalls = true)
    {
        Vec2 heldDiff = heldPosition - body.position;
        Fix heldDist = Vec2.Magnitude(heldDiff);
        Vec2 heldDir = Vec2.NormalizedSafe(heldDiff);

        Vec2 fpDiff = firepoint - body.position;
        Fix fpDist = Vec2.Magnitude(fpDiff);
        Vec2 fpDir = Vec2.NormalizedSafe(fpDiff);

        Fix interpolatedDist = Fix.Lerp(heldDist, fpDist, heldPosLerpFactor01);
        Vec2 interpolatedDir = Vec2.Slerp(heldDir, fpDir, heldPosLerpFactor01);

        if (raycastWalls)
        {
            // A held item's object is switched off only for its own raycast; spells skip the wall
            // check, and black holes call with raycastWalls false.
            if(heldItemState == HeldItemType.item) //Fix for weapons sticking through walls
            {
                heldItem?.gameObject.SetActive(false);
                interpolatedDist = interpolationWallRaycast(body.position, interpolatedDir, interpolatedDist);
                heldItem?.gameObject.SetActive(true);
            }
            else if (heldItemState != HeldItemType.spell)
            {
                interpolatedDist = interpolationWallRaycast(body.position, interpolatedDir, interpolatedDist);
            }
        }

        heldPosition = body.position + interpolatedDir * interpolatedDist;
    }

    /// <summary>
    /// Per-frame Unity update, used only to keep the drill loop sound going while pulling fast.
    /// </summary>
    void Update()
    {
        if (multiplierLastFrame > 4 && state == MagnetState.pulling)
        {
            AudioManager.Get().PlayOrContinueLoop("drill_loop");
        }
    }

    /// <summary>
    /// Steps each tick: aim, timer, pull and pickup, held-object upkeep, the release check,
    /// effects, then ground and air movement with speed caps. Aim below the dead zone keeps the
    /// previous direction. While time is stopped for this player, pulling, firing and everything
    /// after the particle update are skipped.
    /// </summary>
    public override void UpdateSim(Fix simDeltaTime)
    {
        Vec2 aimVec = player.AimVector();
        Fix playerAimMagnitude = Vec2.Magnitude(aimVec);
        if (playerAimMagnitude > Constants.DEADZONE)
        {
            inputVector = aimVec / playerAimMagnitude;
        }

        ParticleSystem.MainModule main = idleSpark.main;
        ParticleSystem.MinMaxGradient color = main.startColor;

        Color sColor = color.color;
        // The spark's alpha follows the body sprite's alpha.
        sColor.a = spriteRen.color.a;
        main.startColor = sColor;

        //return here because stuff is still renered etc. when dead, would destroy effects for example
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        timeSpentPulling += GameTime.FixedDeltaTime(player.Id, simDeltaTime);
        if (state == MagnetState.pulling || state == MagnetState.prepulling || state == MagnetState.locked)
        {
            // Going past maxPullDuration in prepulling, pulling or locked pauses the gun.
            if (timeSpentPulling > maxPullDuration)
            {
                enterPause();
            }
        }

        bool TimeIsStopped = GameTime.IsTimeStoppedFor(playerInfo.playerId);
        Vec2 fp = CurrentFirePoint();
        if (!TimeIsStopped)
        {
            if (state == MagnetState.pulling || state == MagnetState.prepulling)
            {
                bool pulled = TryPullItems();
                if (TryPickupNearbyItems())
                {
                    state = MagnetState.locked;
                    // A grab restarts the timer, so the lock gets its own full maxPullDuration.
                    timeSpentPulling = Fix.Zero;

                    AudioManager.Get().Play("magnetPickup");
                    AudioManager.Get().Play("beamSparks1", 0.1f);
                }
            }
        }

        fp = CurrentFirePoint();

        //Handle item itteraction
        SpriteRenderer heldRenderer = null;
        if (state == MagnetState.locked)
        {
            nullItemTypeIfDropped();
            switch (heldItemState)
            {
                case HeldItemType.nothing:
                    enterPause();
                    break;
                case HeldItemType.spell:
                    // An item or spell that drifts beyond the squared lock distance is dropped
                    // back to pulling, and the rest of this tick is skipped.
                    if (Vec2.SqrMagnitude(fp - heldItem.position) > maxLockDist)
                    {
                        heldItem = null;
                        state = MagnetState.pulling;
                        return;
                    }
                    UpdateHeldPosition(fp);
                    heldItem.position = heldPosition;
                    // A tenth of the held object's velocity becomes recoil on the player before
                    // the object's velocity is zeroed, so it moves only with the gun.
                    body.externalVelocity += heldItem.velocity / (Fix) 10;
                    heldItem.velocity = Vec2.zero;
                    heldItem.Hold(2, this);
                    heldBoulder?.Hold();
                    break;
                case HeldItemType.item:
                    heldItem?.gameObject.SetActive(false);
                    fp = RaycastForWalls(inputVector, fp);
                    heldItem?.gameObject.SetActive(true);

                    if (Vec2.SqrMagnitude(fp - heldItem.position) > maxLockDist)
                    {
                        heldItem = null;
                        state = MagnetState.pulling;
                        return;
                    }
                    UpdateHeldPosition(fp);
                    heldItem.position = heldPosition;
                    body.externalVelocity += heldItem.velocity / (Fix) 10;
                    heldItem.velocity = Vec2.zero;
                    if(pickedupBounceBall != null && !pickedupBounceBall.IsDestroyed)
                    {
                        // Subtracting the elapsed time freezes the held bounce ball's activation
                        // timer; a held grenade instead gets its self-destruct delay pushed back.
                        pickedupBounceBall.timeSinceActivation -= GameTime.FixedDeltaTime(playerInfo.playerId, simDeltaTime);
                    }
                    else
                    {
                        Grenade grenade = heldItem.GetComponent<Grenade>();
					    if (grenade)
                        {
                            grenade.selfDestructDelay += simDeltaTime * GameTime.PlayerTimeScale;
                        }
                    }

                    heldItem.Hold(2, this);
                    heldBoulder?.Hold();
                    DetPhysics.Get().MoveObjectOutOfWalls(heldItem.GetComponent<IPhysicsCollider>());
                    break;
                case HeldItemType.player:
                    fp = RaycastForWalls(inputVector, fp);
                    UpdateHeldPosition(fp);
                    heldItemSlimeController.body.position = heldPosition;
                    heldItemSlimeController.ApplyRagDoll(smallRagdollDuration, Vec2.zero, false, false, null);
                    heldItemSlimeController.playerPhysics.skipNextUpdate = true;
                    break;
                case HeldItemType.blackhole:
                    fp = CurrentFirePoint();
                    // A black hole that has lost its mass is no longer positioned and pulling
                    // resumes.
                    if(heldBlackHole.GetMass() > 0)
                    {
                        UpdateHeldPosition(fp, false);
                        heldBlackHole.dCircle.position = heldPosition;
                    }
                    else
                    {
                        enterPull();
                    }
                    
                    heldBlackHole?.Hold(this, 3);
                    break;
            }
        }

        // Only a locked gun keeps an ignored collider; in every other state the player collides
        // with everything again.
        if (state != MagnetState.locked)
        {
            playerCol.ignoredCollider[0] = null;
        }
        if (TimeIsStopped == false)
        {
            // Releasing the button fires once: a cancel sound plays when nothing is locked and a
            // shoot sound when something is.
            if (player.AbilityButtonIsDown(playerInfo.AbilityButtonUsedIndex012) == false && hasFired == false)
            {
                if (heldItemState == HeldItemType.nothing || state != MagnetState.locked)
                {
                    AudioManager.Get().Play("magnetCancel");
                }
                else
                {
                    AudioManager.Get().Play("magnetShoot");
                    AudioManager.Get().PlayRandomWithPrefix("beamSparks",0.0f);
                }

                Fire(inputVector);
            }
        }
        
        if (state == MagnetState.locked || state == MagnetState.exiting)
        {
            switch (heldItemState)
            {
                case HeldItemType.nothing:
                    break;
                case HeldItemType.item:
                    heldRenderer = heldItem?.GetComponent<SpriteRenderer>();
                    break;
                case HeldItemType.spell:
                    heldRenderer = null;
                    break;
                case HeldItemType.player:
                    heldRenderer = heldItemSlimeController?.GetComponentInChildren<SpriteRenderer>();
                    break;
                case HeldItemType.blackhole:
                    heldRenderer = heldBlackHole?.GetComponent<SpriteRenderer>();
                    break;
            }
        }

        if(TimeIsStopped) return;

        updateParticle(heldRenderer);

        //Visuals

        if (state == MagnetState.pulling)
        {
            // Crossing 3 upward starts the drill sound. Above 3 the multiplier is doubled for the
            // animation speed, and the tick step is its ceiling: 2.3 moves each counter 3, and 3.5
            // becomes 7, moving each by 7.
            Fix multiplier = pullStrMultiplierCurve.Evaluate(timeSpentPulling/maxPullDuration);

            if (multiplierLastFrame <= 3 && multiplier > 3)
            {
                AudioManager.Get().Play("drill_start");
            }

            multiplierLastFrame = multiplier;

            if(multiplier > 3)
            {
                multiplier *= 2;
            }

            magnetTicks -= (int)((long) Fix.Ceiling(multiplier));
            batteryTicks += (int)((long) Fix.Ceiling(multiplier));
        }
        else if (state == MagnetState.locked)
        {
            // While locked, only the battery animates, running backward 4 ticks at a time.
            batteryTicks -= 4;
        }

        UpdateMagnetBatteryVisual();
        Debug.DrawRay((Vector3)CurrentFirePoint(),((Vector3)inputVector).normalized*20);
 
        if (physics.IsGrounded())
        {
            // A grounded player is ungrounded with low gravity when they have any self-imposed
            // speed or their ground is gone or disabled.
            if (Vec2.SqrMagnitude(body.selfImposedVelocity) > (Fix)0.000001f
                || physics.getAttachedGround() == null || physics.getAttachedGround().isActiveAndEnabled == false)
            {
                physics.gravity_modifier = (Fix) 0.03f;
                physics.UnGround(true);
            }
        }

        //Airborne
        if (!physics.IsGrounded())
        {
            physics.AddGravityFactor();

            // The held boulder's hitbox is off during the player's raycasts and switched back on
            // right after.
            bool gettingPulled = state == MagnetState.locked && heldBoulder != null && !heldBoulder.IsDestroyed;
            if (gettingPulled)
            {
                heldBoulder.hitbox.enabled = false;
            }
            bool wasGrounded = physics.VelocityBasedRaycasts(true, simDeltaTime);
            
            if (gettingPulled)
            {
                heldBoulder.hitbox.enabled = true;
            }

            // Touching ground after firing ends the ability at once with justlanded set, without
            // waiting for the exit animation.
            if (wasGrounded && hasFired)
            {
                AbilityExitInfo exitInfo = new AbilityExitInfo();
                body.rotation = Fix.Zero;

                exitInfo.justlanded = true;
                exitInfo.groundedSpeed = physics.groundedSpeed;
                exitInfo.isGrounded = physics.IsGrounded();
                exitInfo.isFacingRight = inputVector.x >= 0;
                exitInfo.position = body.position;
                exitInfo.externalVelocity = body.externalVelocity;
                exitInfo.selfImposedVelocity = body.selfImposedVelocity;
                exitInfo.currentlyAttachedGround = physics.getAttachedGround();
                exitInfo.lastSprite = spriteRen.sprite;
                exitInfo.groundedLocalPosition = physics.LocalPlatformPos;
                exitInfo.radius = physics.radius;

                GetComponent<PlayerCollision>().ignoredCollider[0] = null;
                ability.ExitAbility(exitInfo);
            }
        }
        if (physics.IsGrounded())
        {
            physics.Move(Vec2.zero, simDeltaTime);
        }

        // Before firing, the body turns to the aim and speed is capped at maxSlowMoSpeed. After
        // firing, air control is blended: before (2,0), after (4,0) and a 0.5 blend give (3,0).
        if (!hasFired)
        {
            var normal = new Vec2(-inputVector.y, inputVector.x);
            body.up = normal;

            if (Vec2.Magnitude(body.selfImposedVelocity) > maxSlowMoSpeed)
            {
                body.selfImposedVelocity = Vec2.Normalized(body.selfImposedVelocity) * maxSlowMoSpeed;
            }
        }
        else
        {
            Vec2 before = body.selfImposedVelocity;

            Fix sideMovement = player.HorizontalAxis();
            physics.AirealMovement(sideMovement, simDeltaTime);

            Vec2 after = body.selfImposedVelocity;
            body.selfImposedVelocity = Vec2.Lerp(before, after, airealControlBlend);
        }

        // The player's normal top speed caps the velocity in both cases.
        if (Vec2.Magnitude(body.selfImposedVelocity) > physics.Speed)
        {
            body.selfImposedVelocity = Vec2.Normalized(body.selfImposedVelocity) * physics.Speed;
        }

        if (physics.IsGrounded())
        {
            physics.DropPlatformTest();
        }
    }
}
