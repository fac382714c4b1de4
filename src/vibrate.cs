/*
 * Bobs the object vertically around the position captured in Init, with a y offset of amplitude ×
 * sin(Speed × elapsed time). Elapsed time comes from GameTime.FixedDeltaTime for this object's id
 * holder. For example, amplitude 2 and Speed π give a two-second cycle of ±2.
 */
using BoplFixedMath;
using UnityEngine;

public class vibrate : MonoUpdatable
{
    public Fix Speed;
    public Fix amplitude;
    Vec2 startPos;
    Fix cTime = Fix.Zero;

    IPlayerIdHolder idHolder;
    FixTransform fixTrans;
    
    void Awake() {
        Updater.RegisterUpdatable(this);
        idHolder = GetComponent<IPlayerIdHolder>();
        fixTrans = GetComponent<FixTransform>();
    }
    public override void Init() {
        startPos = fixTrans.position;
    }

    public override void UpdateSim(Fix SimDeltaTime) {
        cTime += GameTime.FixedDeltaTime(idHolder, SimDeltaTime);
        Vec2 move = new Vec2(Fix.Zero, amplitude * Fix.Sin(Speed* cTime));
        fixTrans.position = startPos + move;
    }
}
