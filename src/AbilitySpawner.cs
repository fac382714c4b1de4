/*
 * Spawns random ability pickups at its own position on a timer. Time accumulates each sim tick
 * except while time is stopped; once it exceeds SpawnDelay a pickup is created with a random unit
 * vector and a random ability, and after MaxSpawns spawns the component disables itself.
 */
using UnityEngine;

using BoplFixedMath;

public class AbilitySpawner: MonoUpdatable
{
    public DynamicAbilityPickup pickupPrefab;

    Fix SpawnDelay = 40;
    private int MaxSpawns = 3;
    private Fix time = Fix.Zero;
    private int spawns = 0;

    FixTransform fixTrans;

    public override void Init()
    {
    }

    public void Awake()
    {
        Updater.RegisterUpdatable(this);
        fixTrans = GetComponent<FixTransform>();
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        time = time + (GameTime.IsTimeStopped() ? Fix.Zero : simDeltaTime);
        // The comparison is strict and the timer restarts from zero without carrying the excess,
        // so each interval lasts a little more than 40.
        if (time > SpawnDelay)
        {
            time = Fix.Zero;
            Spawn();
            spawns += 1;
            if (spawns >= MaxSpawns)
            {
                // With MaxSpawns 3, enabled is set to false right after the third spawn.
                this.enabled = false;
            }
        }
    }

    private void Spawn()
    {
        var ability = FixTransform.InstantiateFixed<DynamicAbilityPickup>(pickupPrefab, fixTrans.position);
        ability.InitPickup(null, null, Updater.RandomUnitVector());
        ability.SwapToRandomAbility();
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawCube(transform.position, 5 * UnityEngine.Vector3.one);
    }
}
