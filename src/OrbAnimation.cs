/*
 * Applies beam colors, an owner id and a scale to an orb's sprites, particle systems and
 * explosion. Awake caches the orange particle system's start radius and start size, and SetScale
 * multiplies those values for both particle systems.
 */
using System;
using UnityEngine;

// Use this class to pass visual states like colors to the objects directly
public class OrbAnimation : MonoBehaviour
{
    public SpriteRenderer white;
    public SpriteRenderer orange;
    public SpriteRenderer yellow;
    public SpriteRenderer red;

    public ParticleSystem particleOrange;
    public ParticleSystem particleWhite;

    [NonSerialized]
    public DPhysicsCircle hitbox;

    float particleStartRadius;
    float particleStartSize;

    Explosion explosion;

    void Awake()
    {
        hitbox = GetComponent<DPhysicsCircle>();
        explosion = GetComponent<Explosion>();
        // Both particle systems are scaled from the orange system's baseline, so the white
        // system's own authored radius and size are replaced on the first SetScale.
        particleStartRadius = particleOrange.shape.radius;
        particleStartSize = particleOrange.main.startSize.constant;
    }

    public void SetColors(DetPhysics.BeamColors colors)
    {
        white.color = colors.white;
        orange.color = colors.orange;
        yellow.color = colors.yellow;
        red.color = colors.red;

        // Particle module structs write through to their system, so setting the local copy changes
        // the particles.
        ParticleSystem.MainModule mainModule = particleOrange.main;
        mainModule.startColor = colors.orange;
        ParticleSystem.MainModule mainModuleWhite = particleWhite.main;
        mainModuleWhite.startColor = colors.white;

        // A dark white color, with every channel below 0.5, is drawn at sorting order 10;
        // otherwise it uses order 4.
        if (colors.white.r < 0.5 && colors.white.g < 0.5 && colors.white.b < 0.5)
        {
            white.sortingOrder = 10;
        }
        else
        {
            white.sortingOrder = 4;
        }
    }

    public void SetOwnerId(int id)
    {
        explosion.PlayerOwnerId = id;
    }
    public void SetScale(float scale)
    {
        if (particleOrange == null) return;
        var psOCA = particleOrange.shape;
        psOCA.radius = particleStartRadius * scale;
        var psWCA = particleWhite.shape;
        psWCA.radius = particleStartRadius * scale;
        
        var psOCB = particleOrange.main;
        psOCB.startSize = particleStartSize * scale;
        var psWCB = particleWhite.main;
        psWCB.startSize = particleStartSize * scale;
    }
}
