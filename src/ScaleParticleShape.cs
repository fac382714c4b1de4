/*
 * Each frame, sets the particle system's emission shape scale to this object's world scale times
 * ScalingSpeed.
 */
using UnityEngine;

public class ScaleParticleShape : MonoBehaviour
{
    public float ScalingSpeed = 1;

    ParticleSystem particle;

    void Awake()
    {
        particle = GetComponent<ParticleSystem>();
    }

    void Update()
    {
        var sh = particle.shape;
        // lossyScale includes parent scaling: parent 2 and self 1.5 with speed 1 gives 3.
        sh.scale = transform.lossyScale * ScalingSpeed;
    }
}
