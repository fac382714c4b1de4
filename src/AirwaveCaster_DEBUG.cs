/*
 * Spawns airwavePrefab at its own fixed-point position whenever accumulated simulation time
 * exceeds CastFrequency, then restarts the count; editor gizmos add a second and third ring as the
 * count passes one and two thirds of that period.
 */
using UnityEngine;

using BoplFixedMath;

public class AirwaveCaster_DEBUG : MonoUpdatable
{
    FixTransform fixTrans;

    public Fix CastFrequency = (Fix)4;
    Fix timePassed;
    public FixTransform airwavePrefab;

    void Start()
    {
        
    }

    public void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, 1);
        if (timePassed > CastFrequency / (Fix)3)
        {
            Gizmos.DrawWireSphere(transform.position, 2);
        }
        if (timePassed > CastFrequency * (Fix)2 /(Fix)3)
        {
            Gizmos.DrawWireSphere(transform.position, 3);
        }

    }



    public override void Init()
    {
        timePassed = Fix.Zero;
    }

    private void Awake()
    {
        fixTrans = GetComponent<FixTransform>();
        Updater.RegisterUpdatable(this);
    }


    public override void UpdateSim(Fix SimDeltaTime)
    {
        timePassed += SimDeltaTime;
        // The test is strict, so with CastFrequency 4 and steps of 0.5, a spawn happens on the
        // ninth step at 4.5, not the eighth at 4.
        if (timePassed > CastFrequency)
        {
            FixTransform.InstantiateFixed(airwavePrefab, fixTrans.position);
            timePassed = Fix.Zero;
        }
    }

}
