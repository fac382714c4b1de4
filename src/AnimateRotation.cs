/*
 * Each simulation step advances a local clock by the step times the player time scale, then sets
 * the body's rotation to the Rotation curve at that time times multiplier.
 */
using UnityEngine;
using BoplFixedMath;

public class AnimateRotation : MonoUpdatable
{
    public Fix multiplier = Fix.One;
    public AnimationCurveFixed Rotation;

    /// <summary>
    /// Init is empty, so this clock only starts from zero when the component is created.
    /// </summary>
    private Fix cTime = Fix.Zero;
    private BoplBody body;

    public override void Init() { }
    void Update() { }


    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        body = GetComponent<BoplBody>();
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        cTime += simDeltaTime * GameTime.PlayerTimeScale;
        var rot = Rotation.Evaluate(cTime) * multiplier;
        body.rotation = rot;
    }

    
}
