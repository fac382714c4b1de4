/*
 * Each LateUpdate, copies the chosen axes of the main camera's position onto this object,
 * optionally negated and offset, and can copy its orthographic size onto a camera on this object;
 * axes that are not followed keep their value.
 */
using UnityEngine;

public class FollowMainCamera : MonoBehaviour
{
    public float xMultiplier = 1;
    public bool followX, negateX, followY, negateY, followZ, negateZ, mimicCameraSize;
    public Vector3 offset;
    private Camera thisCamera, mainCamera;
    
    private void Awake()
    {
        mainCamera = Camera.main;
        thisCamera = GetComponent<Camera>();
    }

    private void LateUpdate()
    {
        var pos = transform.position;
        if (followX)
        {
            pos.x = negateX ? -mainCamera.transform.position.x : mainCamera.transform.position.x;
            // The multiplier applies after negation and before the offset, e.g. camera x 4,
            // negated, multiplier 0.5 and offset 1 give -1.
            pos.x *= xMultiplier;
            pos.x += offset.x;
        }

        if (followY)
        {
            pos.y = negateY ? -mainCamera.transform.position.y : mainCamera.transform.position.y;
            pos.y += offset.y;
        }
        
        if (followZ)
        {
            pos.z = negateZ ? -mainCamera.transform.position.z : mainCamera.transform.position.z;
            pos.z += offset.z;
        }

        if (mimicCameraSize && thisCamera)
        {
            thisCamera.orthographicSize = mainCamera.orthographicSize;
        }

        transform.position = pos;
    }
    
}
