using System;
using UnityEngine;

/// <summary>
/// This script is a complicated way of ensuring there's a global 2D texture that shaders can sample.
/// Even if you don't need to support 18:9, the Destory and Create in GenerateRenderTarget are still useful for ensuring that all the settings will be what you want them.
/// </summary>

public class ParticleCamera : MonoBehaviour
{  //Setting this instead relying on GetComponent<Camera>() ensures we're actually referring to a camera in the scene.
    //[HideInInspector] actually is crucial if you want to use RequireComponent(typeof(Camera))

    [SerializeField, HideInInspector] private Camera particleCamera;

    public string globalTextureName = "_FireParticleRT";
    public bool force18by9 = false;

    void Start()
    {
        //Do nothing yet
    }

    void Awake()
    {
        particleCamera = GetComponent<Camera>();

        // An aspect of 2 is 18:9 whatever the screen shape.
        if (force18by9)
            particleCamera.aspect = 2f;

        GenerateRenderTarget();
    }

    private void GenerateRenderTarget()
    {
        //Clearing the non-existent 1600x900 target
        if (particleCamera.targetTexture != null)
        {
            // Detach before destroying so the camera never points at a destroyed texture.
            RenderTexture tempTarget = particleCamera.targetTexture;
            particleCamera.targetTexture = null;
            DestroyImmediate(tempTarget);
        }

        //Creating the runtime targetTexture
        particleCamera.targetTexture = new RenderTexture(particleCamera.pixelWidth, particleCamera.pixelHeight, 24);

        particleCamera.targetTexture.filterMode = FilterMode.Bilinear;
        // Clamp keeps samples at the edges from wrapping to the opposite side.
        particleCamera.targetTexture.wrapMode = TextureWrapMode.Clamp;

        //Just in case some GC happens and the shader tries to read from a destroyed target, even though that really shouldn't happen
        Shader.SetGlobalTexture(globalTextureName, particleCamera.targetTexture);
    }
}
