/*
 * Shakes a body by a random offset of fixed length every vibrationFreq simulation steps. It
 * removes the previous offset first, so the body jitters around its path instead of drifting.
 */
using UnityEngine;
using BoplFixedMath;

public class UnstableProjectile : MonoUpdatable
{
    public Fix vibrationAmplitude = Fix.One;
    public int vibrationFreq = 1;


    private BoplBody body;
    private Vec2 currentOffset;
    private int frame = 0;

    void Awake()
    {
        Updater.RegisterUpdatable(this);
        body = GetComponent<BoplBody>();
    }

    public override void Init() 
    {
        currentOffset = Vec2.zero;

    }

    public override void UpdateSim(Fix SimDeltaTime)
    {
        frame++;
        // vibrationFreq must not be zero; with 3, the offset changes on steps 3, 6, 9 and so on.
        if(frame % vibrationFreq != 0)
        {
            return;
        }

        body.position -= currentOffset;

        var offset = vibrationAmplitude * Updater.RandomUnitVector();
        body.position += offset;

        currentOffset = offset;
    }

}
