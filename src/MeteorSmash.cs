/*
 * Runs a ground-pound ability as a small state machine driven by UpdateSim. OnEnterAbility syncs
 * position from the player and either plays a grounded entry animation or goes straight to Jump.
 * Jump rises along speedCurve and then moves to a vibrating hold. Releasing the button, or holding
 * past maxHoldTime, calls Dash, which raycasts straight down and teleports the player to the first
 * platform or water it reaches. On a platform hit it applies force, shake, a shockwave and a smear
 * hitbox, each scaled by how long the hold lasted. Every path out funnels through ExitAbility,
 * which hands an AbilityExitInfo back to Ability.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using BoplFixedMath;

[RequireComponent(typeof(Ability))]
public class MeteorSmash : MonoUpdatable, IAbilityComponent, IPlayerIdHolder
{
    #region vars
    /// <summary>
    /// Hold time in seconds past which a platform hit also drops the players standing on it and
    /// uses the stronger shake.
    /// </summary>
    public Fix timeBeforeDrop = 1;
    public Fix maxHoldTime = 2;
    /// <summary>
    /// Minimum hold before releasing the button can trigger the dash, applied only when the ability
    /// starts in the air; Jump copies it into trueMinHoldTime.
    /// </summary>
    public Fix minHoldTime = (Fix)0.5;
    /// <summary>
    /// Seconds spent in the current state; reset on entry, in Vibrate and in Vibrate_fromAirStart,
    /// so during Vibrate it measures hold time.
    /// </summary>
    Fix timePassed = 0;
    public Fix vibrationStr = 1; 
    /// <summary>
    /// Number of simulation updates the Dash state waits before UpdateSim resolves the landing
    /// position.
    /// </summary>
    public int FixedUpdatesInDash = 5;
    public Fix smearScaling = (Fix)0.5;
    public Fix jumpSpeed;
    public Fix holdSpeed;
    public AnimationCurveFixed speedCurve;
    public AnimationData animData;
    public Fix groundForce = (Fix)30;
    public Fix spinSpeed = (Fix)100;
    public Fix playerPushForce = (Fix)30;

    public GameObject SmokePrefab;
    public GameObject SmearFramePrefab;
    public Shockwave ShockwavePrefab;

    PlayerInfo playerInfo;
    Player player;

    State state;
    Ability ability;
    SpriteRenderer spriteRen;
    PlayerBody body;
    PlayerPhysics physics;
    SpriteAnimator animator;
    FixTransform fixTrans;
    DPhysicsBox hitbox;
    /// <summary>
    /// Effective minimum hold: 0 when the jump started grounded, minHoldTime when it started in the
    /// air.
    /// </summary>
    Fix trueMinHoldTime;

    List<RaycastInformation> raycastHits = new List<RaycastInformation>();

    public Fix shakeStr = 30;
    public Fix shakeDuration = 1;
    public Fix rotationStr = 1;
    bool hasEnteredAbility = false;
    /// <summary>
    /// Last vibration jitter added to fixTrans.position, subtracted on the next update so the
    /// jitter never accumulates into drift.
    /// </summary>
    Vec2 prevOffset = Vec2.zero;
    int updatesPassedInDash = 0;

    public AnimationCurveFixed spinCurve;

    /// <summary>
    /// Platform used by the Dash state to reattach after FixedUpdatesInDash updates; cleared on
    /// every entry.
    /// </summary>
    StickyRoundedRectangle hitGround = null;
    Fix HitGroundLocalPosition;
    RaycastHit2D[] rayCastHits = new RaycastHit2D[1];

    public LayerMask raycastMask;
    ParticleSystem smokeParticle;
    #endregion

    #region init
    public override void Init()
    {
    }

    public void OnScaleChanged(Fix scaleMultiplier)
    {
       
    }

    void Awake()
    {
        Updater.RegisterUpdatable(this);
        body = GetComponent<PlayerBody>();
        ability = GetComponent<Ability>();
        spriteRen = GetComponent<SpriteRenderer>();
        physics = GetComponent<PlayerPhysics>();
        animator = GetComponent<SpriteAnimator>();
        fixTrans = GetComponent<FixTransform>();
        hitbox = GetComponent<DPhysicsBox>();
        // The whole smoke prefab is spawned once and kept for the ability's lifetime, with only
        // its child ParticleSystem held; the rotation from down to up turns it 180 degrees.
        smokeParticle = Instantiate(SmokePrefab, transform.position, Quaternion.FromToRotation(Vector3.down, Vector3.up)).GetComponentInChildren<ParticleSystem>();
    }

    void OnDestroy()
    {
        if (smokeParticle != null)
        {
            // Awake stored only the child ParticleSystem, so the spawned root is reached through
            // its parent.
            Destroy(smokeParticle.transform.parent.gameObject); //is referenced on spawn
        }
    }
    #endregion

    #region smash
    /// <summary>
    /// Resets every per-use field, because one instance is reused across activations and the
    /// previous use may have ended in any state.
    /// </summary>
    public void OnEnterAbility()
    {
        //Called when ability button pressed and entering ability

        ability.KillPlayersOnContact = false;

        hasEnteredAbility = true;
        hitGround = null;

        spriteRen.enabled = true;

        playerInfo = ability.GetPlayerInfo();
        player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);
        // Position and physics state come from the player's PlayerInfo, and the hitbox is
        // refreshed so the raycasts below start from the synced position.
        physics.SyncPhysicsTo(playerInfo);
        hitbox.UpdatePhysicsPositions();

        spriteRen.material = playerInfo.playerMaterial;
        body.rotation = 0;
        transform.rotation = Quaternion.identity;

        timePassed = 0;
        state = State.Anticipation;
        prevOffset = Vec2.zero;
        body.selfImposedVelocity = Vec2.zero;
        body.externalVelocity = Vec2.zero;

        // A grounded start plays the gEnter animation first and calls Jump when it finishes,
        // leaving the state at Anticipation meanwhile. An airborne start calls Jump immediately.
        if (playerInfo.isGrounded) 
        {
            animator.beginAnimThenDoAction(animData.GetAnimation("gEnter"), Jump);
        }
        else
        {
            Jump();
        }
    }

    public void Jump() 
    {
        // Called while airborne, no lift is needed, so it goes straight to the hold and keeps the
        // minimum hold time.
        if (!playerInfo.isGrounded) 
        {
            trueMinHoldTime = minHoldTime;
            Vibrate_fromAirStart();
            return;
        }
        trueMinHoldTime = 0;
        
        AudioManager.Get().Play("meteor_jump");

        // Grounded by raycast, the lift is physics.extraJumpTeleportMultiplier; otherwise a fixed
        // 1.75 units is used.
        bool raycastHit = physics.IsGrounded();
        physics.UnGround(true, false);

        if (raycastHit)
        {
            body.position += Vec2.up * physics.extraJumpTeleportMultiplier;
        }
        else
        {
            body.position += Vec2.up * (Fix)1.75;
        }

        transform.position = body.position;

        // If a downward velocity raycast over one standard step still finds ground, the ability
        // ends at once as a grounded exit instead of jumping.
        if (physics.VelocityBasedRaycasts(true, Updater.standardFixedDeltaTime)) //Hit ground instantly
        {
            body.selfImposedVelocity = Vec2.zero;
            ExitAbilityGrounded();
            return;
        }
        fixTrans.position += Vec2.up * physics.extraJumpTeleportMultiplier;
        // Initial rise speed is speedCurve at the current timePassed times jumpSpeed; UpdateSim
        // keeps re-evaluating this each tick while in Jump.
        body.selfImposedVelocity = Vec2.up * speedCurve.Evaluate(timePassed) * jumpSpeed;
        // The air animation's end callback moves the ability into the Vibrate hold.
        animator.beginAnimThenDoAction(animData.GetAnimation("air"), Vibrate);

        state = State.Jump;
    }

    /// <summary>
    /// Entered from the jump; restarting timePassed makes hold time count from here.
    /// </summary>
    public void Vibrate()
    {
        timePassed = 0;
        animator.beginAnimation(animData.GetAnimation("hold"));
        state = State.Vibrate;
        player.Rumble(Rumble.BuildTension);
    }

    /// <summary>
    /// Air-start variant that chains the aStartHold animation into hold instead of calling back.
    /// </summary>
    public void Vibrate_fromAirStart()
    {
        timePassed = 0;
        animator.beginAnimThenPlayAnim(animData.GetAnimation("aStartHold"), animData.GetAnimation("hold"));
        state = State.Vibrate;
        player.Rumble(Rumble.BuildTension);
    }

    public void ExitAbility(AbilityExitInfo exitInfo) 
    {
        // Only the BuildTension rumble started by Vibrate is cleared; any other rumble state is
        // left alone.
        if (player.RumbleState == Rumble.BuildTension) 
        {
            player.RumbleState = Rumble.None;
        }
        ability.KillPlayersOnContact = false;
        hasEnteredAbility = false;
        ability.ExitAbility(exitInfo);
    }

    /// <summary>
    /// Builds exit info for landing on the platform physics is currently attached to, facing right
    /// with no grounded speed.
    /// </summary>
    void ExitAbilityGrounded()
    {
        AbilityExitInfo exitInfo = new AbilityExitInfo();
        exitInfo.groundedSpeed = 0;
        exitInfo.isFacingRight = true;
        exitInfo.selfImposedVelocity = body.selfImposedVelocity;
        exitInfo.externalVelocity = body.externalVelocity;
        exitInfo.isGrounded = true;
        exitInfo.justlanded = true;
        exitInfo.currentlyAttachedGround = physics.getAttachedGround();
        exitInfo.position = body.position;
        exitInfo.radius = physics.radius;
        exitInfo.groundedLocalPosition = physics.LocalPlatformPos;
        ExitAbility(exitInfo);
    }

    /// <summary>
    /// Same exit info as the grounded case but airborne with no attached ground, used after falling
    /// into water or out of bounds.
    /// </summary>
    void ExitAbilityNoGround()
    {
        AbilityExitInfo exitInfo = new AbilityExitInfo();
        ability.KillPlayersOnContact = false;
        exitInfo.groundedSpeed = (Fix)0;
        exitInfo.isFacingRight = true;
        exitInfo.selfImposedVelocity = body.selfImposedVelocity;
        exitInfo.externalVelocity = body.externalVelocity;
        exitInfo.isGrounded = false;
        exitInfo.justlanded = false;
        exitInfo.currentlyAttachedGround = null;
        exitInfo.position = body.position;
        exitInfo.radius = physics.radius;
        ExitAbility(exitInfo);
    }

    void Update()
    {
        // The vibrate loop sound runs from the frame update rather than the simulation, and only
        // while not paused.
        if (state == State.Vibrate && !GameSessionHandler.GameIsPaused)
        {
            AudioManager.Get().PlayOrContinueLoop("meteor_vibrate");
        }
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        // Time advances by the per-player delta that GameTime returns for this player, not by
        // simDeltaTime directly.
        timePassed += GameTime.FixedDeltaTime(player.Id, simDeltaTime);

        switch (state)
        {
            case State.Anticipation:
                // During Anticipation the player is only moved with zero input while the gEnter
                // animation plays.
                physics.Move(Vec2.zero, simDeltaTime, true);
                break;
            case State.Jump:
                body.selfImposedVelocity = Vec2.up * speedCurve.Evaluate(timePassed) * jumpSpeed;

                break;
            case State.Vibrate:
                // Dash fires once hold exceeds maxHoldTime, or exceeds trueMinHoldTime with the
                // button released. Example with defaults and an air start: releasing at 0.3 s
                // keeps vibrating; releasing at 0.6 s dashes; holding on dashes after 2 s.
                if (timePassed > maxHoldTime || (timePassed > trueMinHoldTime && !player.AbilityButtonIsDown(playerInfo.AbilityButtonUsedIndex012)))
                {
                    Dash();
                    animator.beginAnimation(animData.GetAnimation("release"));
                    // Return skips the ground raycast at the end, since Dash has already
                    // repositioned the player.
                    return;
                }
                else
                {
                    // Jitter is a random unit direction times vibrationStr times hold time, never
                    // below 0.5; with vibrationStr 1 it is 0.5 units until 0.5 s and 1.5 units at
                    // 1.5 s.
                    Vec2 vibrationOffset = Vec2.NormalizedSafe(Updater.RandomInsideUnitCircle()) * vibrationStr * Fix.Max(timePassed, (Fix)0.5);
                    fixTrans.position -= prevOffset;
                    fixTrans.position += vibrationOffset;
                    prevOffset = vibrationOffset;
                    body.selfImposedVelocity = Vec2.up * holdSpeed;
                    // Each tick keeps 80% of external velocity, so knockback fades quickly while
                    // holding.
                    body.externalVelocity *= (Fix)0.8;
                }
                break;
            case State.Dash:
                updatesPassedInDash++;
                // Resolution happens on the first update where the counter exceeds
                // FixedUpdatesInDash, which is the sixth with the default of 5.
                if (updatesPassedInDash > FixedUpdatesInDash)
                {
                    if (hitGround != null)
                    {
                        fixTrans.position = hitGround.PositionFromLocalPlayerPos(HitGroundLocalPosition, physics.radius);
                        physics.AttachToGround(hitGround, fixTrans.position);
                        ExitAbilityGrounded();
                        return;
                    }
                    else
                    {
                        // Without a stored platform the player is placed 20 units below the water
                        // line each update.
                        fixTrans.position = new Vec2(fixTrans.position.x, SceneBounds.WaterHeight - 20);
                    }
                }
                // Dash always returns here so no ground raycast runs while dashing.
                return;
        }
        // In Anticipation, Jump and a non-releasing Vibrate tick, touching ground ends the ability
        // as a grounded exit.
        if (physics.VelocityBasedRaycasts(true, simDeltaTime)) 
        {
            ExitAbilityGrounded();
        }
    }

    /// <summary>
    /// Spawns a damaging streak at the landing point whose hitbox and sprite are stretched to span
    /// from the start to the end of the dash.
    /// </summary>
    void SpawnSmearEffect(Vec2 from, Vec2 to)
    {
        GameObject newSmearEffect = FixTransform.InstantiateFixed(SmearFramePrefab, to);

        SpriteRenderer newSpriteRen = newSmearEffect.GetComponent<SpriteRenderer>();
        DPhysicsBox newHitbox = newSmearEffect.GetComponent<DPhysicsBox>();
        FixTransform newTr = newSmearEffect.GetComponent<FixTransform>();
        newHitbox.ManualInit(); //Otherwise it will do raycast hits before init/metadata fetch and crash
        // Slot 0 of both collision ignore lists is overwritten, so the player ignores only the
        // most recently spawned smear.
        ability.GetSlimeController().GetPlayerCollision().ignoredCollider[0] = newHitbox;
        ability.GetPlayerCollision().ignoredCollider[0] = newHitbox;

        Vec2 lengthDiff = (to - from);
        Vec2 extent = newHitbox.CalcExtents();
        Fix originalY = extent.y;

        // Half-extent equals half the dash length, and width follows the player's scale; a 4 unit
        // dash gives extent.y 2.
        extent.y = Vec2.Magnitude(lengthDiff) * (Fix)0.5;
        extent.x *= fixTrans.Scale;

        newHitbox.SetExtents(extent);

        Vec2 offset = newTr.offset;
        // The transform offset scales by the same ratio as the extent so the box stays aligned
        // with the stretched sprite.
        offset.y *= (extent.y / originalY);
        newTr.offset = offset;

        // Visual stretch is dash length over the prefab's original half-extent; with originalY 1
        // and a 4 unit dash the y scale is 4.
        float lengthRatio = ((Vector2)lengthDiff).magnitude / (float)originalY;
        newSmearEffect.transform.localScale = new Vector3((float)fixTrans.Scale, lengthRatio, 1);

        // Colours are copied from the player's material so the streak matches the player.
        newSpriteRen.material.SetVector("_Scale", new Vector4(1, newSmearEffect.transform.localScale.y * (float)smearScaling, 1));
        newSpriteRen.material.SetColor("_ShadowColor", spriteRen.material.GetColor("_ShadowColor"));
        newSpriteRen.material.SetColor("_MainColor", spriteRen.material.GetColor("_MainColor"));
        newSpriteRen.material.SetColor("_ReflectionColour", spriteRen.material.GetColor("_ReflectionColour"));

        Explosion newHurt = newSmearEffect.GetComponent<Explosion>();
        // Damage from the streak is credited to this player.
        newHurt.PlayerOwnerId = playerInfo.playerId;
    }

    void Dash()
    {
        ability.KillPlayersOnContact = true;
        // Hold fraction is clamped to at most 1; hitting at 1 s with maxHoldTime 2 gives 0.5.
        Fix holdPercentage = Fix.Min(timePassed / maxHoldTime, Fix.One);
        state = State.Dash;
        updatesPassedInDash = 0;
        body.selfImposedVelocity = Vec2.zero;
        body.externalVelocity = Vec2.zero;
        spriteRen.enabled = false;
        raycastHits.Clear();

        // Casts from the bottom of the player circle straight down, excluding the player's own
        // physics parent.
        bool raycastHit = DetPhysics.Get().RaycastAll(fixTrans.position + Vec2.down * physics.radius, Vec2.down, 1000000, raycastMask, raycastHits, hitbox.GetPhysicsParent().instanceId);

        Vec2 oldPos = body.position;
        if (raycastHit)
        {
            // Hits are walked in list order. Wall ends the ability grounded, water ends it
            // airborne, and anything else receives a synthetic collision before the loop moves on.
            for (int i = 0; i < raycastHits.Count; i++)
            {
                Vec2 newPos = raycastHits[i].nearPos;
                if (raycastHits[i].layer == LayerMask.NameToLayer("wall"))
                {
                    StickyRoundedRectangle hitPlatform = raycastHits[i].pp.fixTrans.GetComponent<StickyRoundedRectangle>();

                    Vec2 exacthit = hitPlatform.GetClosestPoint(newPos);
                    smokeParticle.transform.parent.transform.position = exacthit;
                    smokeParticle.Play();
                    body.position = newPos;
                    HitGroundLocalPosition = hitPlatform.LocalPlayerPosFromPos(exacthit, physics.radius);
                    // Maps hold fraction 0..1 to a force multiplier of 0.5..1; a 0.5 fraction
                    // gives 0.75.
                    Fix holdMapped = (holdPercentage + Fix.One) * (Fix)0.5;
                    hitPlatform.GetGroundBody().AddForceAtPosition(Vec2.down * groundForce * holdMapped, newPos);
                    StickyRoundedRectangle attachedPlatform = hitPlatform.GetComponent<StickyRoundedRectangle>();

                    //Effect size
                    float particleSize = (1.0f + (float)holdPercentage * (0.4f)) * Mathf.Min((float)fixTrans.Scale, 1.5f);
                    smokeParticle.transform.localScale = new Vector3(particleSize, particleSize, 1);
                    smokeParticle.transform.GetChild(0).localScale = new Vector3(particleSize, particleSize, 1);

                    // Holding longer than timeBeforeDrop drops everyone attached to the platform,
                    // pushed by playerPushForce times hold time, and applies full shake. Shorter
                    // holds only shake at a third of the strength.
                    if (timePassed > timeBeforeDrop)
                    {
                        attachedPlatform.DropAllAttachedPlayers(playerInfo.playerId, playerPushForce * timePassed);
                        hitPlatform.GetComponent<ShakablePlatform>()?.AddShake(shakeDuration, shakeStr, 100, null, spinCurve);
                    }
                    else
                    {
                        hitPlatform.GetComponent<ShakablePlatform>()?.AddShake(shakeDuration, shakeStr/3, 0, null, spinCurve);
                    }

                    Shockwave newShockwave = FixTransform.InstantiateFixed(ShockwavePrefab, newPos);
                    newShockwave.SetPlayerId(playerInfo.playerId);
                    // The shockwave ignores the platform that was hit, so its force goes only to
                    // other objects, scaled by holdMapped below.
                    newShockwave.AddObjectToIgnore(hitPlatform.gameObject.GetInstanceID());

                    newShockwave.platformForce = newShockwave.platformForce * holdMapped;
                    newShockwave.defaultForce = newShockwave.defaultForce * holdMapped;

                    SpawnSmearEffect(oldPos, newPos);
                    // Final position is recomputed from the platform-local point so the player
                    // sits on the surface, radius included.
                    body.position = hitPlatform.PositionFromLocalPlayerPos(HitGroundLocalPosition, physics.radius);
                    physics.AttachToGround(hitPlatform, fixTrans.position);

                    AudioManager.Get().Play("meteor_dash");
                    ExitAbilityGrounded();
                    return;
                }
                else if (raycastHits[i].layer == LayerMask.NameToLayer("Water"))
                {
                    // Water sends the player 20 units below the water line; the smear still ends
                    // at the raycast hit point.
                    body.position = new Vec2(body.position.x, SceneBounds.WaterHeight - (Fix)20f);
                    transform.position = body.position;
                    SpawnSmearEffect(oldPos, newPos);
                    AudioManager.Get().Play("dash");
                    ExitAbilityNoGround();
                    return;
                }

                body.position = newPos;

  
                Box collider = hitbox.physicsBox;
                collider.center = newPos;
                // The object that was hit is told the player's box struck it from above at speed
                // 50.
                CollisionInformation collisionInformation = new CollisionInformation
                {
                    collider = collider,
                    colliderImpactVelocity = Vec2.down * 50,
                    colliderPP = hitbox.pp,
                    contactPoint = newPos,
                    layer = this.gameObject.layer,
                    normal = Vec2.up,
                    penetration = (Fix)0.1,
                    pp = raycastHits[i].pp
                };

                raycastHits[i].pp.collisionCallback.OnCollide(collisionInformation);

                // The player's own hitbox is told a unit circle at the hit point struck it, so
                // both sides run their collision handling.
                Circle shape = new Circle();
                shape.center = raycastHits[i].nearPos;
                shape.layer = raycastHits[i].layer;
                shape.radius = Fix.One;

                collisionInformation = new CollisionInformation
                {
                    collider = shape,
                    colliderImpactVelocity = Vec2.zero,
                    colliderPP = raycastHits[i].pp,
                    contactPoint = newPos,
                    layer = raycastHits[i].layer,
                    normal = Vec2.up,
                    penetration = (Fix)0.1,
                    pp = hitbox.pp
                };

                hitbox.OnCollide(collisionInformation);
                // hasEnteredAbility is cleared by ExitAbility, so false here means one of the
                // collision callbacks ended the ability; the dash then stops after its sound and
                // smear. Otherwise the loop continues with the next hit.
                if (!hasEnteredAbility) 
                {
                    AudioManager.Get().Play("dash");
                    SpawnSmearEffect(oldPos, newPos);
                    return;
                }
            }
        }
        else //No ground within 1.000.000, must be out of bounds
        {
            // With nothing below, the player is placed 10 units under the water line and the smear
            // stops at the water surface.
            body.position = new Vec2(body.position.x, SceneBounds.WaterHeight - 10);
            SpawnSmearEffect(oldPos, new Vec2(body.position.x, SceneBounds.WaterHeight));
            body.selfImposedVelocity = Vec2.zero;
            body.externalVelocity = Vec2.zero;
            AudioManager.Get().Play("dash");
            ExitAbilityNoGround();
            return;
        }
    }

    #endregion


    #region PlayerID
    /// <summary>
    /// The id is not stored here; it always comes from the ability's PlayerInfo.
    /// </summary>
    public void SetPlayerId(int id)
    {

    }

    /// <summary>
    /// playerInfo is assigned in OnEnterAbility, so these getters expect the ability to have been
    /// entered at least once.
    /// </summary>
    public int GetPlayerId()
    {
        return playerInfo.playerId;
    }

    public Material GetPlayerMaterial()
    {
        return playerInfo.playerMaterial;
    }
    #endregion
}
