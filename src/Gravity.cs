/*
 * Each simulation tick, pulls the sibling PlayerBody's self-imposed vertical velocity down by
 * accel times modifier and caps the fall at maxFallSpeed; registering with Updater in Awake is
 * what makes UpdateSim run.
 */
using BoplFixedMath;
using UnityEngine;

public class Gravity : MonoUpdatable {

    [Header("Default")]
    public Fix accel;
    public Fix maxFallSpeed;
    public Fix modifier = Fix.One;

    PlayerBody body;

    void Awake() {
        Updater.RegisterUpdatable(this);
        body = GetComponent<PlayerBody>();
    }
    public override void Init()
    {
    
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        // The step is per tick and not scaled by simDeltaTime; one step can pass the cap, so the
        // next check clamps it back to -maxFallSpeed.
        if (body.selfImposedVelocity.y > -maxFallSpeed) {
            body.selfImposedVelocity = new Vec2(body.selfImposedVelocity.x, body.selfImposedVelocity.y - (accel * modifier));
        }
        if (body.selfImposedVelocity.y < -maxFallSpeed) {
            body.selfImposedVelocity = new Vec2(body.selfImposedVelocity.x, -maxFallSpeed);
        }
    }
}
