/*
 * On Awake, including in edit mode, gives this camera a new render texture matching its pixel
 * size, with a 24-bit depth buffer and bilinear filtering. The texture is published to all shaders
 * as the global _ReflectionRT. Any previous target texture is detached and destroyed first, so
 * each Awake replaces the texture rather than adding another. The size then stays fixed until the
 * next Awake.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Events;

[ExecuteInEditMode]
public class reflectiveCamera : MonoBehaviour
{    
    [SerializeField, HideInInspector]
    private Camera reflCamera;
    


    private static string globalTextureName = "_ReflectionRT";

    // ============ lifecycle methods ============ //
    void Start() { }

        void Awake()
    {
        GenerateRenderTarget();
    }


    // ============ behaviour methods ============ //
    // generate render texture
    private void GenerateRenderTarget()
    {
        
        reflCamera = GetComponent<Camera>();


            if (reflCamera.targetTexture != null)
            {
                var tex = reflCamera.targetTexture;
                reflCamera.targetTexture = null;
                DestroyImmediate(tex);
            }

        reflCamera.targetTexture = new RenderTexture(reflCamera.pixelWidth, reflCamera.pixelHeight, 24);
            reflCamera.targetTexture.filterMode = FilterMode.Bilinear;

            Shader.SetGlobalTexture(globalTextureName, reflCamera.targetTexture);
        
    }
}
