/*
 * Holds a velocity and rotation pair, either passed in or copied from a PlayerBody's self-imposed
 * velocity and rotation.
 */
using UnityEngine;
using BoplFixedMath;

public class SpeedContainer
{
    public Vec2 velocity;
    public Fix rotation;
    public void UpdateWithBody(PlayerBody body)
    {
        velocity = body.selfImposedVelocity;
        rotation = body.rotation;
    }
    public SpeedContainer(Vec2 velocity, Fix rotation)
    {
        this.rotation = rotation;
        this.velocity = velocity;
    }
    public SpeedContainer()
    {
    }
}
