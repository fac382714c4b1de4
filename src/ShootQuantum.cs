/*
 * Fires an instant ray that marks the first thing it meets for temporary removal through a
 * QuantumTunnel, and draws the beam with particle systems created once and reused. Shoot finds the
 * target with a point check and then a raycast, handles shots fired from under water, and hands
 * the hit to BlinkObject, which acts according to the hit's layer. A water hit from above reflects
 * the ray and calls Shoot again with alreadyHitWater set. If that second ray meets water too, it
 * becomes a hit on the shooter, so the ray bounces at most once. Tunnels for ordinary targets sit
 * in one static list shared by every instance, so repeated hits on the same object reuse its
 * tunnel.
 */
using UnityEngine;
using System.Collections.Generic;
using BoplFixedMath;

public class ShootQuantum : MonoBehaviour, IGun
{   
    /// <summary>
    /// Ray length in world units; a miss draws the beam to this full length.
    /// </summary>
    private Fix maxDistance = 100;
    public LayerMask collisionMask;
    public Fix WallDuration = 3;
    public Fix WallDelay = 1f;
    public Fix WallShake = 1f;
    public float raycastEffectSpacing;

    public GameObject WaterExplosion;
    public GameObject WaterRing;
    public GameObject RayCastEffect;
    public QuantumTunnel QuantumTunnelPrefab;
    public ParticleSystem RaycastParticlePrefab;
    public ParticleSystem RaycastParticleHitPrefab;
    public Fix minPlayerDuration = 1;

    public Material onHitWallMaterail;
    public Material onHitResizableWallMaterail;
    public Material onDissapearResizableWallMaterail;
    public Material onHitBlackHoleMaterial;

    private ParticleSystem rayParticle;
    private ParticleSystem hitParticle;
    /// <summary>
    /// A second beam for the incoming leg of a water reflection, so that leg stays visible while
    /// rayParticle draws the outgoing leg.
    /// </summary>
    private ParticleSystem rayParticle2;

    /// <summary>
    /// Burst particles per world unit of beam length, measured once from the prefab; for example,
    /// 40 particles over a shape 8 units wide gives 5 per unit, so a 3-unit beam emits 15.
    /// </summary>
    private float rayDensity;
    /// <summary>
    /// Shared by every ShootQuantum; BlinkObject looks up a target's tunnel here by the victim's
    /// instance ID.
    /// </summary>
    private static System.Collections.Generic.List<QuantumTunnel>
        spawnedQuantumTunnels = new System.Collections.Generic.List<QuantumTunnel>();

    private Ability ability;
    /// <summary>
    /// The Ability's cooldown as read in Awake; BlinkObject restores it before each tunnel hit, so
    /// onPlayerHitCD applies only to player hits.
    /// </summary>
    private Fix baseCD;

    public Fix onPlayerHitCD;

    void Awake()
    {

        ability = GetComponent<Ability>();
        if(ability != null)
        {
            baseCD = ability.Cooldown;
        }

        rayParticle = Instantiate(RaycastParticlePrefab);
        hitParticle = Instantiate(RaycastParticleHitPrefab);
        rayParticle2 = Instantiate(RaycastParticlePrefab);

        rayDensity = rayParticle.emission.GetBurst(0).count.constant / rayParticle.shape.scale.x;
    }

    public void Shoot(Vec2 firepointFIX, Vec2 directionFIX, ref bool hasFired, int playerId, bool alreadyHitWater = false)
    {
        Vec2 firepoint = firepointFIX;
        Vec2 direction = directionFIX; 

        AudioManager.Get().Play("laserShoot");
        Debug.DrawRay((Vector2)firepoint, (float)maxDistance * (Vector2)direction, new Color(255, 255, 0));

        // Unless this is the reflected shot, this object stays inactive during the point check and
        // raycast below and is reactivated straight after them.
        if (!alreadyHitWater)
        {
            gameObject.SetActive(false);
        }
        // A fire point already inside a rounded rect counts as hitting that rect; only when it
        // does not is a ray cast to the closest hit within maxDistance.
        RaycastInformation hit = DetPhysics.Get().PointCheckAllRoundedRects(firepoint);
        if(!hit)
        {
            hit = DetPhysics.Get().RaycastToClosest(firepoint, direction, maxDistance, collisionMask);
        }

        if (!alreadyHitWater)
        {
            gameObject.SetActive(true);
        }

        // spawn wall in water
        if ((!alreadyHitWater && firepointFIX.y <= SceneBounds.WaterHeight) || (alreadyHitWater && hit.layer == LayerMask.NameToLayer("Water")))
        {
            // This runs when firing from at or below the water height, or when the reflected ray
            // meets water again. The beam is drawn to the hit, and the result is rewritten as a
            // hit on the shooter's own physics parent on the Player layer, so BlinkObject tunnels
            // the shooter.
            spawnRayCastEffect(firepoint, direction, hit.nearDist, false, Vec2.up, reflected: true);

            rayParticle.Stop();
            GameObject waterRing = Instantiate(WaterRing);
            AudioManager.Get().Play("waterExplosion");
            // Only x follows the hit, while y and z come from the WaterRing prefab; nearPos is
            // read here, before it is overwritten below.
            waterRing.transform.position = new Vector3(WaterRing.transform.position.x + (float)hit.nearPos.x, WaterRing.transform.position.y, WaterRing.transform.position.z);

            hit.layer = LayerMask.NameToLayer("Player");
            hit.pp = GetComponent<DPhysicsBox>().GetPhysicsParent();
            hit.nearDist = 0.1;
            hit.farDist = 0.1;
            hit.nearPos = hit.pp.fixTrans.position;
            hit.farPos = hit.pp.fixTrans.position;
            // Only an underwater shot restarts the ray upward from the shooter, and the later beam
            // effect then starts there.
            if (!alreadyHitWater)
            {
                direction = Vec2.up;
                directionFIX = Vec2.up;
                firepoint = hit.nearPos;
                firepointFIX = hit.nearPos;
            }
        }

        if (hit)
        {
            // The surface normal at the hit point is used only to orient the hit particle effect.
            Vec2 normalNotNormalized = PhysTools.NormalAtPoint(hit.pp.monobehaviourCollider, hit.nearPos);

            Vec2 normal = Vec2.NormalizedSafe(normalNotNormalized);

            BlinkObject(hit, firepoint, direction, normal, ref hasFired, playerId);

        }
        else
        {
            spawnRayCastEffect(firepoint, direction, maxDistance, false, Vec2.up);
        }


        // This is set after any recursive reflected Shoot, so it is true on every path.
        hasFired = true;

    }

    /// <summary>
    /// Acts on a resolved hit by its layer: water reflects the ray, effector zones and weapons get
    /// an untracked tunnel, orbs not yet of blink type are converted, and everything else gets a
    /// tracked tunnel set up according to its layer. Shoot passes no alreadyHitWater here, so the
    /// water branch depends on the layer alone.
    /// </summary>
    public void BlinkObject(RaycastInformation hit, Vec2 firepoint, Vec2 direction, Vec2 normal, ref bool hasFired, int playerId, bool alreadyHitWater = false)
    {   
        if (hit.layer == LayerMask.NameToLayer("Water") && !alreadyHitWater)
        {
            spawnRayCastEffect(firepoint, direction, hit.nearDist, false, normal, reflected: true);

            rayParticle.Stop();
            // Mirrors the ray about the horizontal, so a direction of (0.6, -0.8) becomes (0.6,
            // 0.8).
            direction = new Vec2(direction.x, direction.y * -(Fix)1);
            // The nested Shoot runs with alreadyHitWater true, so a second water hit becomes a hit
            // on the shooter and cannot reflect again.
            Shoot(hit.nearPos, direction, ref hasFired, playerId, true);
            Debug.DrawRay(hit.nearPos, direction * maxDistance, Color.magenta);

            GameObject waterRing = Instantiate(WaterRing);
            AudioManager.Get().Play("waterExplosion");
            waterRing.transform.position = new Vector3(WaterRing.transform.position.x + (float)hit.nearPos.x, WaterRing.transform.position.y, WaterRing.transform.position.z);
        }
        else if (hit.layer == LayerMask.NameToLayer("EffectorZone") || hit.layer == LayerMask.NameToLayer("weapon"))
        {
            
            spawnRayCastEffect(firepoint, direction, hit.nearDist, true, normal); 
            GameObject hitObject = hit.pp.fixTrans.gameObject;

            // These tunnels are not added to spawnedQuantumTunnels, and one spawned on an
            // InvincibilityZone is not initialised here.
            QuantumTunnel effectorOrb = FixTransform.InstantiateFixed(QuantumTunnelPrefab,
                    hit.pp.fixTrans.position);
            if (!hit.pp.fixTrans.gameObject.CompareTag("InvincibilityZone"))
                effectorOrb.Init(hitObject, WallDuration, null);
        }
            
        else
        {

            spawnRayCastEffect(firepoint, direction, hit.nearDist, true, normal);

            // An orb not yet of blink type is only converted, and the method returns; an orb that
            // is already blink falls through and is tunnelled like any other object.
            if(hit.layer == LayerMask.NameToLayer("orb"))
            {
                Orb orb = hit.pp.fixTrans.GetComponent<Orb>();
                if (orb.orbType != Orb.OrbType.blink)
                {
                    orb.SetOrbType(Orb.OrbType.blink);
                    spawnRayCastEffect(firepoint, direction, hit.nearDist, true, normal);
                    return;
                }
            }

            GameObject hitObject = hit.pp.fixTrans.gameObject;

            // Find corresponding quantum tunnel for object
            QuantumTunnel tunnel = null;
            // Scans the whole list; if several tunnels share this victim, the last one found is
            // used.
            for (int i = 0; i < spawnedQuantumTunnels.Count; i++)
            {
                if (spawnedQuantumTunnels[i].Victim.GetInstanceID()
                    == hitObject.GetInstanceID())
                {
                    tunnel = spawnedQuantumTunnels[i];
                }
            }

            // If not corresponding tunnel exists create a new one
            if (tunnel == null)
            {
                // The new tunnel is placed at the target and recorded, so later hits on the same
                // object find it.
                tunnel = FixTransform.InstantiateFixed(QuantumTunnelPrefab,
                    hit.pp.fixTrans.position);
                spawnedQuantumTunnels.Add(tunnel);
                
            }

            // reset cd
            if(ability != null){
                // Restored before the layer checks, so only the player branch below leaves a
                // different cooldown.
                ability.Cooldown = baseCD;
            }

            if (hitObject.layer == LayerMask.NameToLayer("wall"))
            {

                ShakablePlatform sp = hitObject.GetComponent<ShakablePlatform>();
                
                // Resizable walls feed their scale, bevel radius and extents into the hit
                // material, so the shake effect matches the wall's shape.
                if(hitObject.CompareTag("ResizablePlatform"))
                {
                    Material matRef = onHitResizableWallMaterail;
                    SpriteRenderer source = hitObject.GetComponent<SpriteRenderer>();

                    DPhysicsRoundedRect drr = hitObject.GetComponent<DPhysicsRoundedRect>();
                    
                    matRef.SetFloat("_Scale", hitObject.transform.localScale.x);
                    matRef.SetFloat("_BevelRadius", (float)drr.radius);
                    Vec2 extents = drr.CalcExtents();
                    matRef.SetFloat("_RHeight", (float)extents.y);
                    matRef.SetFloat("_RWidth", (float)extents.x);

                    // The wall shakes for WallDelay, and only after that delay does the tunnel
                    // take it for WallDuration.
                    sp.AddShake(WallDelay, WallShake, 10, matRef);
                    tunnel.DelayedInit(hitObject, WallDuration, WallDelay, onDissapearResizableWallMaterail);
                }
                else 
                {
                    sp.AddShake(WallDelay, WallShake, 10, onHitWallMaterail);
                    tunnel.DelayedInit(hitObject, WallDuration, WallDelay);
                }
            }
            else if (hitObject.layer == LayerMask.NameToLayer("RigidBodyAffector"))
            {
                if (hitObject.GetComponent<BlackHole>() != null)
                {
                    // Black holes get their own tunnel material; other rigid-body affectors get
                    // the default one.
                    tunnel.Init(hitObject, WallDuration, onHitBlackHoleMaterial);
                    return;
                }
                tunnel.Init(hitObject, WallDuration);
                return;
            }
            else if (hitObject.layer == LayerMask.NameToLayer("Player")){
                if(ability != null){
                    // A player hit replaces the cooldown that was just restored to baseCD.
                    ability.Cooldown = onPlayerHitCD;
                }
                IPlayerIdHolder hitPlayerBody = hitObject.GetComponent<IPlayerIdHolder>();
                Player hitPlayer = PlayerHandler.Get().GetPlayer(hitPlayerBody.GetPlayerId());
                if(hitPlayer != null){
                    hitPlayer.timesHitByBlinkgunThisRound++;
                }
                // With the defaults this is max(1, 0.3 × 3) = 1; with WallDuration 5 it becomes
                // 1.5.
                Fix playerDuration = Fix.Max(minPlayerDuration, (Fix)0.3 * WallDuration);
                tunnel.Init(hitObject, playerDuration, null, isPlayer: true);
            }
            else {
                tunnel.Init(hitObject, WallDuration);
            }
           


        }


    }

    /// <summary>
    /// Stretches a beam particle system from start to start + dir × dist and sizes its burst so the
    /// particle density stays the same. For example, start (0,0), dir (1,0) and dist 6 put the
    /// system at (3,0), 6 units wide, with a burst of 6 × rayDensity.
    /// </summary>
    public void spawnRayCastEffect(Vector2 start, Vector2 dir, float dist, bool didHit, Vec2 normal,
       bool reflected = false)
    {
        ParticleSystem ray = reflected ? rayParticle2 : rayParticle;

        ParticleSystem.ShapeModule shape = ray.shape;
        ParticleSystem.EmissionModule emission = ray.emission;
        ParticleSystem.Burst burst = emission.GetBurst(0);

        shape.scale = new Vector3(dist, shape.scale.y, shape.scale.z);
        ray.transform.right = dir;
        ray.transform.position = start + dir * dist * 0.5f;
        burst.count = dist * rayDensity;
        emission.SetBurst(0, burst);
        ray.Play();

        // A reflected leg uses rayParticle2 and also marks the bounce point, advancing the hit
        // effect 0.16 seconds before playing it.
        if(reflected)
        {
            hitParticle.transform.position = start + dir * dist;
            hitParticle.transform.up = normal;
            hitParticle.Simulate(0.16f);
            hitParticle.Play();
        }

        if (!didHit) return;

        // Restarts the hit burst at the beam's end, with its up axis along the surface normal.
        hitParticle.Stop();
        hitParticle.transform.position = start + dir * dist;
        hitParticle.transform.up = normal;
        hitParticle.Play();
    }

}
