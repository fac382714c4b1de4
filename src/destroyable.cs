/*
 * Destroys its GameObject through Updater.DestroyFix when its collider reports a hit on the
 * Explosion or Projectile layer. Awake registers it with Updater and with its collider, and its
 * simulation overrides do nothing.
 */
using BoplFixedMath;
using UnityEngine;

public class destroyable : MonoUpdatable, ICollisionCallback
{
    IPhysicsCollider physCol;

    public void OnCollide(CollisionInformation collision)
    {
        if (collision.layer == LayerMask.NameToLayer("Explosion") ||  collision.layer == LayerMask.NameToLayer("Projectile"))
        {
            Updater.DestroyFix(gameObject);
        }
    }

    void Awake()
    {
        Updater.RegisterUpdatable(this);
        physCol = GetComponent<IPhysicsCollider>();
        physCol.RegisterCollisionCallback(this);
    }

    public override void Init()
    {
    }

    public override bool IsEnabled()
    {
        return false;
    }

    public override void UpdateSim(Fix SimDeltaTime)
    {
    }


}
