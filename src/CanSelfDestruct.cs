using UnityEngine;

/// <summary>
/// Removes its object after lifeSpan seconds, or on its first Update when KillAfterOneFrame is set.
/// </summary>
public class CanSelfDestruct : MonoBehaviour
{
    public bool TimeBasedSelfDestruct;
    public float lifeSpan;
    public bool KillAfterOneFrame;
    float timePassed;

    public void Update()
    {
        if (KillAfterOneFrame)
        {
            Object.Destroy(gameObject);
            return;
        }

        timePassed += Time.deltaTime;

        // When time based, a lifeSpan of zero or less destroys on the first Update.
        if (TimeBasedSelfDestruct && timePassed > lifeSpan)
        {
            Object.Destroy(gameObject);
        }
    }

    public void SelfDestruct()
    {
        Object.Destroy(gameObject);
    }
}
