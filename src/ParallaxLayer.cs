/*
 * Each late frame, places the object at the main camera's position times one minus parallaxSpeed,
 * with the speed floored at 0.05. For example, speed 0.5 with the camera at x 10 puts the object
 * at x 5.
 */
using UnityEngine;

public class ParallaxLayer : MonoBehaviour
{
    [Range(0f, 3f)]
    public float parallaxSpeed = 0.5f;
    
    private Camera mainCamera;
    
    void Start()
    {
        mainCamera = Camera.main;
    }

    void LateUpdate()
    {
        transform.position = mainCamera.transform.position * (1 - Mathf.Max(this.parallaxSpeed, 0.05f));
    }
}
