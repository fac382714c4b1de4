/*
 * Every frame sets the object's x to the main camera's x plus half the orthographic view width
 * (size times aspect), leaving y and z unchanged.
 */
using UnityEngine;

public class KeepInCameraCorner : MonoBehaviour
{
    private Camera main;

    private void Awake()
    {
        main = Camera.main;
    }

    private void Update()
    {
        float halfViewWidth = main.orthographicSize * main.aspect;
        Vector3 position = base.transform.position;
        position.x = halfViewWidth + main.transform.position.x;
        base.transform.position = position;
    }
}
