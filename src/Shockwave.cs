/*
 * Applies a push from this object's position. A circle cast of radius times scale fills a fixed
 * buffer of up to 50 physics objects. Player-layer and lethal-terrain bodies get one
 * distance-scaled shove during activation. Other objects are remembered and then pushed with
 * impulses shaped by forceCurve01. Init resets the clock and runs the cast; when CallEveryFrame is
 * set, UpdateSim replays impulses on that same remembered list until the curve's duration has
 * passed, and then the object destroys itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BoplFixedMath;
using UnityEngine;

public class Shockwave : MonoUpdatable, IPlayerIdHolder
{
    /// <summary>
    /// Base impulse for hits carrying a StickyRoundedRectangle that is not tagged "boulder"; it is
    /// divided by the distance factor in UpdateHitObjects.
    /// </summary>
    public BoplFixedMath.Fix platformForce;

    /// <summary>
    /// Base strength for player pushes, lethal-terrain bodies, boulders and any other hit objects.
    /// </summary>
    public BoplFixedMath.Fix defaultForce;

    /// <summary>
    /// Extra factor applied only when the hit PlayerPhysics reports IsGrounded.
    /// </summary>
    public BoplFixedMath.Fix groundedPlayerForceMultiplier = BoplFixedMath.Fix.One;

    public LayerMask collisionMask;

    public BoplFixedMath.Fix radius = (BoplFixedMath.Fix)5f;

    /// <summary>
    /// Multiplies both the cast radius and the impulse force; player and lethal-terrain pushes use
    /// (scale + 1) / 2 instead.
    /// </summary>
    private BoplFixedMath.Fix scale = BoplFixedMath.Fix.One;

    public bool ActivateOnStart;

    /// <summary>
    /// When true, UpdateSim reapplies impulses every step, and the one-time player and
    /// lethal-terrain pushes use divisor 1 instead of 7.
    /// </summary>
    public bool CallEveryFrame;

    /// <summary>
    /// Simulation time since Init; it is the input to forceCurve01 and is compared against the
    /// curve's duration to decide when to self-destruct.
    /// </summary>
    private BoplFixedMath.Fix timeAlive = BoplFixedMath.Fix.Zero;

    private FixTransform fixTrans;

    public AnimationCurveFixed forceCurve01;

    /// <summary>
    /// Ids that receive impulses in UpdateHitObjects. Player-layer and lethal-terrain hits are
    /// never added, so they are pushed only once.
    /// </summary>
    private HashSet<int> gameObjectIdsHit;

    /// <summary>
    /// Only UpdateHitObjects checks this set, so an ignored player or lethal-terrain object still
    /// receives its activation push.
    /// </summary>
    private HashSet<int> extraObjectsToIgnore;

    /// <summary>
    /// Filled by CircleCastAll, with the first hitCount entries valid. Later steps reuse this list
    /// without casting again, so objects entering the radius afterwards are not affected.
    /// </summary>
    private PhysicsParent[] hits = new PhysicsParent[50];

    private int hitCount;

    /// <summary>
    /// When set, the object is destroyed at the end of its first UpdateSim, after any per-frame
    /// impulses for that step.
    /// </summary>
    public bool killAfterOnFrame;

    public bool isGustAbility;

    private int ownerId;

    public void SetScale(BoplFixedMath.Fix scale)
    {
        this.scale = scale;
    }

    /// <summary>
    /// Relies on Awake having created the set first.
    /// </summary>
    public void AddObjectToIgnore(int objectId)
    {
        extraObjectsToIgnore.Add(objectId);
    }

    public override void Init()
    {
        timeAlive = BoplFixedMath.Fix.Zero;
        // Passing zero means the first UpdateHitObjects call evaluates the curve at time 0 without
        // advancing the clock.
        ActivateShockWave(BoplFixedMath.Fix.Zero);
    }

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        gameObjectIdsHit = new HashSet<int>();
        extraObjectsToIgnore = new HashSet<int>();
        fixTrans = GetComponent<FixTransform>();
    }

    public override void UpdateSim(BoplFixedMath.Fix simDeltaTime)
    {
        if (CallEveryFrame)
        {
            UpdateHitObjects(simDeltaTime);
        }
        if (killAfterOnFrame)
        {
            Updater.DestroyFix(gameObject);
        }
    }

    public void ActivateShockWave(BoplFixedMath.Fix simDeltaTime)
    {
        // Cleared so that a repeated activation starts with no remembered targets.
        gameObjectIdsHit.Clear();
        hitCount = DetPhysics.Get().CircleCastAll(fixTrans.position, radius * scale, collisionMask, ref hits);
        for (int i = 0; i < hitCount; i++)
        {
            int instanceId = hits[i].instanceId;

            // Skips a repeated id only if an earlier entry reached the Add at the end of this
            // loop.
            if (gameObjectIdsHit.Contains(instanceId))
            {
                continue;
            }

            if (hits[i].fixTrans == null || hits[i].fixTrans.IsDestroyed || hits[i].monobehaviourCollider == null)
            {
                continue;
            }

            if (hits[i].fixTrans.gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                Ability hitAbility = hits[i].fixTrans.gameObject.GetComponent<Ability>();
                // Abilities on the Player layer that are flagged not pushable are left alone
                // entirely.
                if (hitAbility != null && !hitAbility.isPushable)
                {
                    continue;
                }
                PlayerPhysics hitPlayer = hits[i].fixTrans.GetComponent<PlayerPhysics>();
                // Player-layer objects without PlayerPhysics are pushed through PlayerBody if they
                // have one, otherwise through BoplBody.
                if (hitPlayer == null && hits[i].fixTrans.gameObject.layer == LayerMask.NameToLayer("Player"))
                {
                    PlayerBody playerBody = hits[i].fixTrans.GetComponent<PlayerBody>();
                    Fix bodyDivisor = Fix.One;
                    // A single activation push is divided by 7, while per-frame mode uses 1.
                    if (!CallEveryFrame)
                    {
                        bodyDivisor = (Fix)7L;
                    }
                    // Effective scale halfway between 1 and scale: scale 3 gives (3+1)/2 = 2, and
                    // scale 1 gives 1.
                    Fix eff = (scale + Fix.One) / 2L;
                    Vec2 direction = hits[i].fixTrans.position - fixTrans.position;
                    // Squared distance over 10, floored at 3. At distance 10 this is 100/10 = 10,
                    // so the push is defaultForce*eff/(10*bodyDivisor); anything closer than about 5.5 units
                    // uses the floor.
                    Fix sqrMagnitude = Fix.Max(Vec2.SqrMagnitude(direction) / 10L, (Fix)3L);
                    Fix bodyForce = defaultForce;
                    bodyForce = eff * bodyForce;
                    bodyForce = bodyForce / (sqrMagnitude * bodyDivisor);
                    if (playerBody != null)
                    {
                        // The direction is not normalized, so at distances beyond the floor the
                        // push shrinks roughly as 1/distance.
                        playerBody.AddForce(direction * bodyForce);
                    }
                    else
                    {
                        BoplBody boplBody = hits[i].fixTrans.GetComponent<BoplBody>();
                        if (boplBody != null)
                        {
                            boplBody.AddForce(direction * bodyForce * 9000L, ForceMode2D.Force);
                        }

                        continue;
                    }

                    continue;
                }

                // Same formula as the body branch. For example, at distance 4 with scale 1 and
                // CallEveryFrame off: 16/10 = 1.6 floors to 3, so the force is defaultForce/(3*7)
                // = defaultForce/21 times the offset.
                Fix playerDivisor = Fix.One;
                if (!CallEveryFrame)
                {
                    playerDivisor = (Fix)7L;
                }

                Fix eff2 = (scale + Fix.One) / 2L;
                Vec2 direction2 = hits[i].fixTrans.position - fixTrans.position;
                Fix sqrMagnitude2 = Fix.Max(Vec2.SqrMagnitude(direction2) / 10L, (Fix)3L);
                Fix playerForce = defaultForce;
                playerForce = (eff2 * playerForce);
                playerForce = playerForce / (sqrMagnitude2 * playerDivisor);

                if (hitPlayer.IsGrounded())
                {
                    hitPlayer.AddForce(groundedPlayerForceMultiplier * direction2 * playerForce);
                    continue;
                }

                hitPlayer.AddForce(direction2 * playerForce);
                continue;
            }
            else if (hits[i].fixTrans.gameObject.layer == LayerMask.NameToLayer("LethalTerrain"))
            {
                IPlatformAttachable platformAttachable = hits[i].fixTrans.GetComponent<IPlatformAttachable>();
                // Objects attached to a platform are skipped; free hazards with a BoplBody get the
                // player-style push scaled like the BoplBody case above.
                if(platformAttachable == null)
                {
                    Fix divisor = Fix.One;
                    if (!CallEveryFrame)
                    {
                        divisor = (Fix)7L;
                    }
                    Fix scaleFactor = (scale + Fix.One) / 2L;
                    Vec2 offset = hits[i].fixTrans.position - fixTrans.position;
                    Fix distanceFactor = Fix.Max(Vec2.SqrMagnitude(offset) / 10L, (Fix)3L);
                    Fix pushForce = defaultForce;
                    pushForce = scaleFactor * pushForce;
                    pushForce /= distanceFactor * divisor;
                    BoplBody hazardBody = hits[i].fixTrans.GetComponent<BoplBody>();
                    if (hazardBody != null)
                    {
                        hazardBody.AddForce(offset * pushForce * 9000L, ForceMode2D.Force);
                        continue;
                    }
                }

                continue;
            }

            // Only objects outside the Player and LethalTerrain layers reach this point and become
            // targets for later impulses.
            gameObjectIdsHit.Add(instanceId);

            // The owner is recorded on a grenade only while the gust achievement is still
            // unearned.
            if (isGustAbility && !AchievementHandler.IsAchieved(AchievementHandler.AchievementEnum.GustAGrenadeIntoAPlayer) && hits[i].fixTrans.gameObject.layer == LayerMask.NameToLayer("item")) {
                var grenadeExplode = hits[i].fixTrans.GetComponent<GrenadeExplode>();
                if (grenadeExplode != null && !grenadeExplode.IsDestroyed) {
                    grenadeExplode.hasBeenGustedBy = ownerId;
                }
            }
        }

        UpdateHitObjects(simDeltaTime);
    }

    private void UpdateHitObjects(BoplFixedMath.Fix simDeltaTime)
    {
        // The curve is sampled before the clock advances, so the factor lags one step behind
        // timeAlive.
        Fix force01 = forceCurve01.Evaluate(timeAlive);

        timeAlive += simDeltaTime;
        // Once the clock passes the curve's end, the object is destroyed and this step applies no
        // impulse.
        if (timeAlive > Tools.Duration(forceCurve01))
        {
            Updater.DestroyFix(gameObject);
            return;
        }

        for (int i = 0; i < hitCount; i++)
        {
            if (hits[i].fixTrans == null || hits[i].fixTrans.IsDestroyed || hits[i].monobehaviourCollider == null)
            {
                continue;
            }
            if (!gameObjectIdsHit.Contains(hits[i].instanceId) || extraObjectsToIgnore.Contains(hits[i].instanceId))
            {
                continue;
            }

            StickyRoundedRectangle rectangle = hits[i].fixTrans.GetComponent<StickyRoundedRectangle>();

            Vec2 pos;
            Vec2 normal;
            Fix force;
            if(rectangle != null)
            {
                // For platforms, the push acts at the nearest surface point and is directed
                // opposite the surface normal there.
                pos = rectangle.GetClosestPoint(fixTrans.position);
                normal = -rectangle.currentNormal(pos);
                // Squared distance over 10, floored at 1.5. At distance 2 this gives 0.4, which
                // floors to 1.5, so the force is the base divided by 1.5.
                Fix dist = Fix.Max(Vec2.SqrMagnitude(fixTrans.position - pos) / 10L, (Fix)1.5);
                if(rectangle.CompareTag("boulder"))
                {
                    force = defaultForce / dist;
                }
                else
                {
                    force = platformForce / dist;
                }
            }
            else
            {
                pos = hits[i].fixTrans.position;
                // Unnormalized offset; only its direction is used, through NormalizedSafe below.
                normal = hits[i].fixTrans.position - fixTrans.position;
                Fix dist = Fix.Max(Vec2.SqrMagnitude(normal) / 10L, (Fix)1.5);
                force = defaultForce / dist;
            }
            
            
            // Scale enters impulses directly here, unlike the halved factor used in activation
            // pushes.
            force *= scale;
            Debug.DrawRay(pos, Vector3.left, Color.red);
            Debug.DrawRay(pos, Vector3.up, Color.red);
            Debug.DrawRay(pos, Vector3.right, Color.red);
            Debug.DrawRay(pos, Vector3.down, Color.red);

            // Black holes take a plain force through their own AddForce; every other target gets
            // an impulse at pos on its collider.
            if(hits[i].fixTrans.gameObject.layer == LayerMask.NameToLayer("RigidBodyAffector"))
            {
                BlackHole blackHole = hits[i].fixTrans.GetComponent<BlackHole>();
                blackHole?.AddForce(Vec2.NormalizedSafe(normal) * force * force01);
            }
            else
            {
                hits[i].monobehaviourCollider.AddForceAtPosition(Vec2.NormalizedSafe(normal) * force * force01, pos, ForceMode2D.Impulse);
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        // Editor aid showing the current scaled cast radius.
        Gizmos.DrawWireSphere(base.transform.position, (float)(radius * scale));
    }

    public void SetPlayerId(int id)
    {
        ownerId = id;
    }

    public int GetPlayerId()
    {
        return ownerId;
    }

    public Material GetPlayerMaterial()
    {
        return null;
    }
}
