/*
 * Turns a grenade into a cluster of flammable smoke clouds. A collision callback or a direct
 * Detonate() call runs SpawnCloud, which places one cloud per cloudOffsets entry, plays the
 * explosion sound, and then the grenade object is destroyed. Each cloud copies the hitbox scale
 * and the item's owner, is added to the thrower's effect buffer while grenade and thrower both
 * exist, and gets its own explosion visual.
 */
using BoplFixedMath;
using UnityEngine;

[RequireComponent(typeof(Item))]
public class SmokeGrenadeExplode2 : MonoUpdatable, IGrenadeDetonation, ICollisionCallback
{
    public FlammableSmoke Smoke;
    
    public GameObject SmokeExplosion;
    
    public Fix spread = Fix.One;
    
    public Fix noise = Fix.One;
    
    public Vec2[] cloudOffsets;
    
    private Item idHolder;
    
    private FixTransform fixTrans;
    
    private DPhysicsCircle hitbox;

    private Grenade grenade;

    void Awake()
    {
        Updater.RegisterUpdatable(this);
        grenade = GetComponent<Grenade>();
        idHolder = GetComponent<Item>();
        hitbox = base.GetComponent<DPhysicsCircle>();
        hitbox.RegisterCollisionCallback(this);
        fixTrans = base.GetComponent<FixTransform>();
    }

    /// <summary>
    /// offset is relative to the grenade's current position; every cloud gets its own random
    /// rotation in [0, 2π).
    /// </summary>
    public void Detonate(Vec2 offset, bool isDuplicatedClone) {
        Fix rotation = Updater.RandomFix(Fix.Zero, Fix.PiTimes2);
        Vec2 spawnPoint = fixTrans.position + offset;
        FlammableSmoke flammableSmoke = FixTransform.InstantiateFixed<FlammableSmoke>(this.Smoke, spawnPoint, rotation);
        flammableSmoke.GetComponent<DPhysicsCircle>().Scale = this.hitbox.Scale;
        flammableSmoke.SetPlayerOwnerId(this.idHolder.OwnerId);
        if (grenade != null && !grenade.IsDestroyed && grenade.thrower != null && !grenade.thrower.IsDestroyed) {
            grenade.thrower.effectBuffer.Add(flammableSmoke);
        }
        // Clouds from a duplicated grenade are also put on the physics delete list with 1200,
        // unlike clouds from an original.
        if (isDuplicatedClone) {
            DetPhysics.Get().AddObjectToDeleteList(flammableSmoke.GetComponent<FixTransform>(), 1200);
        }
        // The explosion visual's scale is taken from the hitbox scale, like the cloud's.
        FixTransform.InstantiateFixed(this.SmokeExplosion, spawnPoint, rotation).transform.localScale = Vector3.one * (float)this.hitbox.Scale;
    }

    public void SpawnCloud()
    {
        for (int i = 0; i < this.cloudOffsets.Length; i++)
        {
            // Offsets are jittered by noise, then scaled by the transform scale and by spread.
            // Example: scale 2, offset (1,0), jitter (0.1,0), spread 1 give (2.2,0).
            Vec2 offsetRotated = this.fixTrans.Scale * (this.cloudOffsets[i] + Updater.RandomInsideUnitCircle() * this.noise) * this.spread;
            this.Detonate(offsetRotated, fixTrans.IsDuplicated);
        }
        AudioManager.Get().Play("smokeBombExplosion");
    }
    
    public void OnCollide(CollisionInformation collision)
    {
        // Collisions do nothing unless the Grenade reports DetonatesOnOwner, and nothing once this
        // component is destroyed.
        if (!grenade.DetonatesOnOwner || IsDestroyed) return;
        // A projectile with a Projectile component that does not ignite explosives is ignored; any
        // other hit, including a projectile lacking that component, detonates.
        if (collision.layer == LayerMask.NameToLayer("Projectile")) {
            if (collision.colliderPP.fixTrans != null) {
                var projectile = collision.colliderPP.fixTrans.GetComponent<Projectile>();
                if (projectile != null && !projectile.IgnitesExplosives) {
                    return;
                }
            }
        }
        Detonate();
    }
    
    public override void Init()
    {
    }

    public override void UpdateSim(Fix SimDeltaTime)
    {
    }

    public void Detonate()
    {
        SpawnCloud();
        // The whole grenade object is destroyed once its clouds are spawned.
        Updater.DestroyFix(base.gameObject);
    }
}
