/*
 * Spawns a projectile owned by the shooting player at the fire point, launches it along the
 * direction with the set speed and spin, and reports the shot as fired.
 */
using UnityEngine;
using BoplFixedMath;

public class ShootProjectile : MonoBehaviour, IGun
{
    [SerializeField]
    private Item projectilePrefab;

    public Fix projectileSpeed;
    public Fix projcetileAngularVelocity;

    public void Shoot(Vec2 firepoint, Vec2 direction, ref bool hasFired, int playerId, bool alreadyHitWater = false)
    {
        Item item = FixTransform.InstantiateFixed(projectilePrefab, firepoint);
        AudioManager.Get().Play("shoot");
        item.OwnerId = playerId;
        BoplBody rb = item.GetComponent<BoplBody>();

        // The launch speed scales with the direction's length, so a unit direction gives exactly
        // projectileSpeed.
        rb.velocity = direction * projectileSpeed;
        rb.up = direction;
        rb.angularVelocity = projcetileAngularVelocity;

        hasFired = true;
    }
}
