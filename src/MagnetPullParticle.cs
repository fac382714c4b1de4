/*
 * Empty MonoBehaviour whose Start and Update methods have no body.
 */
using UnityEngine;

public class MagnetPullParticle : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
