/*
 * Gives the attached camera its own render texture, at the camera's pixel size with a 24-bit depth
 * buffer and point filtering, and publishes it to all shaders as the global texture _MotionMapRT.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class MotionBlurCamera : MonoBehaviour
{

    const string globalTextureName = "_MotionMapRT";
    public Shader shader;
    Camera blurCam;
    // Start is called before the first frame update
    void Start()
    {
        blurCam = GetComponent<Camera>();
        GenerateRenderTarget();
    }
    void GenerateRenderTarget()
    {
        blurCam = GetComponent<Camera>();
        // An existing target texture is detached and destroyed before the new one replaces it, so
        // the old one is not left allocated.
        if (blurCam.targetTexture != null)
        {
            var rt = blurCam.targetTexture;
            blurCam.targetTexture = null;
            DestroyImmediate(rt);
        }

        blurCam.targetTexture = new RenderTexture(blurCam.pixelWidth, blurCam.pixelHeight, 24);
        blurCam.targetTexture.filterMode = FilterMode.Point;
        Shader.SetGlobalTexture(globalTextureName, GetComponent<Camera>().targetTexture);
    }

    private void OnRenderObject()
    {
    }
}
