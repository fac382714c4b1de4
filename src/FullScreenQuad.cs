/*
 * Stretches a sprite of known world size so it fills the main orthographic camera's view,
 * recomputing the scale every LateUpdate and optionally tracking the camera's x and y while
 * keeping its own z.
 */
using UnityEngine;

public class FullScreenQuad : MonoBehaviour
{
    public float spriteWidth = 2f;         // Your sprite's width in world units
    public float spriteHeight = 2f;        // Your sprite's height in world units
    public bool followMainCamera;
    Camera mainCamera;
    void Awake() {
        mainCamera = Camera.main;
        UpdateSize();
        transform.position = Vector3.zero;
    }
    void UpdateSize()
    {
        // Example: orthographic size 5 and aspect 16/9 give a 10 by 17.78 world view, so a 2 by 2
        // sprite scales to 8.89 by 5.
        float worldScreenHeight = mainCamera.orthographicSize * 2f;
        float worldScreenWidth = worldScreenHeight * mainCamera.aspect;

        transform.localScale = new Vector3(
            worldScreenWidth / spriteWidth,
            worldScreenHeight / spriteHeight,
            1f
        );
    }
    void LateUpdate()
    {
        if(followMainCamera) {
            transform.position = new Vector3(mainCamera.transform.position.x, mainCamera.transform.position.y, transform.position.z);
        }
        UpdateSize();
    }

}
