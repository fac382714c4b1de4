/*
 * Each frame, sets the particle system's shape radius from a curve sampled at its normalized
 * playback time, multiplied by a settable scale.
 */
using UnityEngine;

public class portalIndicatorParticle : MonoBehaviour
{
    ParticleSystem particle;
    float scale;
    public AnimationCurve animCurve;


    void Awake()
    {
        particle = GetComponent<ParticleSystem>();
        scale = 1f;


    }
    void Update()
    {
        

        var ring = particle.shape;

        ring.radius = animCurve.Evaluate(particle.time / particle.main.duration) * scale;

    }

    public void SetScale(float s)
    {
        scale = s;
    }
}
