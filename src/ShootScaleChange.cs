/*
 * Fires an instant grow or shrink ray. Shoot finds the first target with a point check and then a
 * raycast, handles shots fired from under water, and passes the hit to ApplyScaleChange, which
 * acts according to the hit's layer. A water hit reflects the ray and calls Shoot again with
 * alreadyHitWater set. That second call switches to collisionMaskNoWater and rewrites any further
 * water hit as a hit on the shooter, so the ray bounces at most once. Most targets get a new
 * ScaleChanger, black holes grow directly and orbs may only change type, while the beam and hit
 * effects reuse particle instances made in Awake and destroyed in OnDestroy.
 */
using UnityEngine;
using BoplFixedMath;

public class ShootScaleChange : MonoBehaviour, IGun
{
    private Fix maxDistance = 100;
    /// <summary>
    /// Passed to BlackHole.Grow; its sign also chooses the grow or shrink sound and gates the
    /// self-hit achievement.
    /// </summary>
    public Fix blackHoleGrowthInverse01 = 1;
    public LayerMask collisionMask;
    /// <summary>
    /// Used for the reflected ray in place of collisionMask.
    /// </summary>
    public LayerMask collisionMaskNoWater;
    public float raycastEffectSpacing;

    public GameObject WaterExplosion;
    public GameObject WaterRing;
    public GameObject RayCastEffect;
    public ScaleChanger ScaleChangerPrefab;
    public GrowthFlare flarePrefab;
    public ParticleSystem RaycastParticlePrefab;
    public ParticleSystem RaycastParticleHitPrefab;

    private ParticleSystem rayParticle;
    /// <summary>
    /// The beam instance's first child, stretched together with the parent but with its own
    /// density.
    /// </summary>
    private ParticleSystem rayParticleChild;
    private ParticleSystem hitParticle;
    private GrowthFlare growthFlare;
    private float rayDensity;
    private float rayDensityChild;

    void Awake()
    {
        rayParticle = Instantiate(RaycastParticlePrefab);
        rayParticleChild = rayParticle.transform.GetChild(0).GetComponent<ParticleSystem>();
        hitParticle = Instantiate(RaycastParticleHitPrefab);

        growthFlare = Instantiate(flarePrefab);
        // Stays inactive until a hit on something with a SpriteRenderer passes that sprite to
        // Init.
        growthFlare.gameObject.SetActive(false);

        // Particles per unit of beam length for the parent and the child, each taken from its
        // prefab's first burst and shape width.
        rayDensity = rayParticle.emission.GetBurst(0).count.constant / rayParticle.shape.scale.x;
        rayDensityChild = rayParticleChild.emission.GetBurst(0).count.constant / rayParticleChild.shape.scale.x;
    }

    void OnDestroy()
    {
        if(rayParticle != null) Destroy(rayParticle.gameObject);
        if(hitParticle != null) Destroy(hitParticle.gameObject);
        if(growthFlare != null) Destroy(growthFlare.gameObject);
    }
    public void Shoot(Vec2 firepointFIX, Vec2 directionFIX, ref bool hasFired, int playerId, bool alreadyHitWater = false)
    {
        Vec2 firepoint = firepointFIX;
        Vec2 direction = directionFIX; 

        AudioManager.Get().Play("fireRaygun");
        Debug.DrawRay((Vector2)firepoint, (float)maxDistance * (Vector2)direction, new Color(255, 255, 0));

        var c_mask = collisionMask;
        if (alreadyHitWater)
        {
            c_mask = collisionMaskNoWater;
        }

        // A fire point already inside a rounded rect counts as a hit; otherwise a ray is cast up
        // to maxDistance with the mask chosen above.
        RaycastInformation hit = DetPhysics.Get().PointCheckAllRoundedRects(firepoint);
        if(!hit)
        {
            hit = DetPhysics.Get().RaycastToClosest(firepoint, direction, maxDistance, c_mask);
        }

        // water collision
        if ((!alreadyHitWater && firepointFIX.y <= SceneBounds.WaterHeight) || (alreadyHitWater && hit.layer == LayerMask.NameToLayer("Water")))
        {
            // Firing from at or below the water height, or a reflected ray meeting water, becomes
            // a hit on the shooter's own physics parent, so the shooter is scaled.
            rayParticle.Stop();

            GameObject waterRing = Instantiate(WaterRing);
            AudioManager.Get().Play("waterExplosion");
            waterRing.transform.position = new Vector3(WaterRing.transform.position.x + (float)hit.nearPos.x, WaterRing.transform.position.y, WaterRing.transform.position.z);

            hit.layer = LayerMask.NameToLayer("Player");
            hit.pp = GetComponent<DPhysicsBox>().GetPhysicsParent();
            hit.nearDist = 0.1;
            hit.farDist = 0.1;
            hit.nearPos = hit.pp.fixTrans.position;
            hit.farPos = hit.pp.fixTrans.position;
            // Only an underwater shot restarts the ray upward from the shooter.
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
            Player player = PlayerHandler.Get().GetPlayer(playerId);
            // Awarded once, to a local player whose growing ray hits their own body.
            if (!AchievementHandler.IsAchieved(AchievementHandler.AchievementEnum.GrowthRayYourself) &&
                blackHoleGrowthInverse01 > 0 &&
                hit.layer == LayerMask.NameToLayer("Player") &&
                hit.pp.fixTrans.GetComponent<IPlayerIdHolder>().GetPlayerId() == playerId &&
                player != null && player.IsLocalPlayer)
            {
                AchievementHandler.TryAwardAchievement(AchievementHandler.AchievementEnum.GrowthRayYourself);
            }
            
            ApplyScaleChange(hit, firepoint, direction, ref hasFired, playerId);
        }
        else
        {
            spawnRayCastEffect(firepoint, direction, maxDistance, false);
        }


        // This is set after any reflected Shoot, so every path reports the shot.
        hasFired = true;


    }

    /// <summary>
    /// Water reflects the ray and returns early, a RigidBodyAffector with a BlackHole grows by
    /// blackHoleGrowthInverse01, and other objects get a ScaleChanger unless they are orbs that
    /// only change type. Every path except water ends with the grow or shrink sound.
    /// </summary>
    public void ApplyScaleChange(RaycastInformation hit, Vec2 firepoint, Vec2 direction, ref bool hasFired, int playerId)
    {

        if (hit.layer == LayerMask.NameToLayer("Water"))
        {
            spawnRayCastEffect(firepoint, direction, hit.nearDist, false, reflected: true);

            rayParticle.Stop();
            // Mirrors the vertical part of the ray, so (0.6, -0.8) becomes (0.6, 0.8).
            direction = new Vec2(direction.x, direction.y * -(Fix)1);
            Shoot(hit.nearPos, direction, ref hasFired, playerId, true);
            Debug.DrawRay(hit.nearPos, direction * maxDistance, Color.magenta);

            GameObject waterRing = Instantiate(WaterRing);
            AudioManager.Get().Play("waterExplosion");
            waterRing.transform.position = new Vector3(WaterRing.transform.position.x + (float)hit.nearPos.x, WaterRing.transform.position.y, WaterRing.transform.position.z);
            return;
        }
        else if (hit.layer == LayerMask.NameToLayer("RigidBodyAffector"))
        {
            spawnRayCastEffect(firepoint, direction, hit.nearDist, true);
            hit.pp.fixTrans.gameObject.GetComponent<BlackHole>()?.Grow(blackHoleGrowthInverse01);
        }
        else {

            spawnRayCastEffect(firepoint, direction, hit.nearDist, true);
            
            if(hit.layer == LayerMask.NameToLayer("orb"))
            {
                Orb orb = hit.pp.fixTrans.GetComponent<Orb>();
                // Grow mode comes from the prefab's multiplier. For example, with multiplier 2 a
                // shrink orb is flipped to grow and the method returns, while a grow orb falls
                // through and is scaled itself.
                bool grow = ScaleChangerPrefab.multiplier > 0;
                if(!(orb.orbType == Orb.OrbType.shrink && !grow || orb.orbType == Orb.OrbType.grow && grow))
                {
                    orb.SetOrbType(grow ? Orb.OrbType.grow : Orb.OrbType.shrink);
                    return;
                }
            }


            GameObject hitObject = hit.pp.fixTrans.gameObject;
            // Spawned at the origin; the victim collider, not the position, ties it to the target.
            ScaleChanger scaler = FixTransform.InstantiateFixed(ScaleChangerPrefab,
                    new Vec2(0, 0));
            scaler.victim = hit.pp.monobehaviourCollider;
            if (hit.pp.fixTrans.gameObject.layer == LayerMask.NameToLayer("spell"))
            {
                scaler.spell = hit.pp.fixTrans.GetComponent<ISpell>();

            }
            Ability ability = hitObject.GetComponent<Ability>();
            if (ability != null)
            {
                scaler.player = PlayerHandler.Get().GetPlayer(ability.GetPlayerId());
            }
            // A SlimeController overrides any player already set from an Ability.
            SlimeController sc = hitObject.GetComponent<SlimeController>();
            if (sc != null)
            {
                scaler.player = PlayerHandler.Get().GetPlayer(sc.GetPlayerId());
            }

            SpriteRenderer sprite = hit.pp.fixTrans?.GetComponent<SpriteRenderer>();
            if(sprite != null)
            {
                growthFlare.Init(sprite);
            }
        }

        if(blackHoleGrowthInverse01 > 0)
        {
            AudioManager.Get().Play("grow");
        }
        else
        {
            AudioManager.Get().Play("shrink");
        }


    }
    /// <summary>
    /// Stretches the beam and its child from start to start + dir × dist, keeping each one's
    /// particle density, while the child moves with its parent's transform. For example, dist 4
    /// with a rayDensity of 5 gives a burst of 20.
    /// </summary>
    public void spawnRayCastEffect(Vector2 start, Vector2 dir, float dist, bool didHit,
        bool reflected = false)
    {
        ParticleSystem.ShapeModule shape = rayParticle.shape;
        ParticleSystem.EmissionModule emission = rayParticle.emission;
        ParticleSystem.Burst burst = emission.GetBurst(0);

        shape.scale = new Vector3(dist, shape.scale.y, shape.scale.z);
        rayParticle.transform.right = dir;
        rayParticle.transform.position = start + dir * dist * 0.5f;
        burst.count = dist * rayDensity;
        emission.SetBurst(0, burst);

        ParticleSystem.ShapeModule shapeChild = rayParticleChild.shape;
        ParticleSystem.EmissionModule emissionChild = rayParticleChild.emission;
        ParticleSystem.Burst burstChild = emissionChild.GetBurst(0);

        shapeChild.scale = new Vector3(dist, shapeChild.scale.y, shapeChild.scale.z);
        burstChild.count = dist * rayDensityChild;
        emissionChild.SetBurst(0, burstChild);

        if(reflected)
        {
            // A reflected leg advances the beam 0.16 seconds before it plays.
            rayParticle.Simulate(0.16f);

            
        }
         rayParticle.Play();

        if (!didHit) return;

        // The hit burst plays at the beam's end only when something was hit.
        hitParticle.transform.position = start + dir * dist;
        hitParticle.Play();
    }


}
