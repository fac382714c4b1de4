/*
 * Short-lived object that registers with the Updater and destroys its game object once ticksPassed
 * reaches LifespanTicks, on the second simulation tick by default.
 */
using UnityEngine;
using BoplFixedMath;

public class MeteorSmear : MonoUpdatable
{
    public int LifespanTicks = 2;
    int ticksPassed;
    int playerId;

    public override void Init()
    {
        
    }

    public override void UpdateSim(Fix SimDeltaTime)
    {
        ticksPassed++;
        if (ticksPassed >= LifespanTicks)
        {
            Updater.DestroyFix(this.gameObject);
        }
    }

    void Awake()
    {       
        Updater.RegisterUpdatable(this);        
    }
}
