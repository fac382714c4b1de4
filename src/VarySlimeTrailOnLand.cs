/*
 * Sets the slime trail's offset from this object's position on Awake, and again each time
 * PlayerPhysics reports attaching to ground.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerPhysics))]
public class VarySlimeTrailOnLand : MonoBehaviour
{
    [SerializeField]
    private VaryScaleWithWorldPos slimeTrail;

    private PlayerPhysics physics;


    void Awake()
    {
        physics = GetComponent<PlayerPhysics>();
        // Removing the handler before adding it means it can never be subscribed twice.
        physics.OnAttachedToGround -= changeOffset;
        physics.OnAttachedToGround += changeOffset;

        slimeTrail.offset = -(Vector2)transform.position + Vector2.one * Mathf.PI * 0.5f;
    }

    void changeOffset(RaycastInformation hit)
    {
        slimeTrail.offset = -(Vector2)transform.position + Vector2.one * Mathf.PI * 0.5f;
    }
}
