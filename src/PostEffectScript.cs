/*
 * Passes each rendered frame through PPMat, then has the camera of the scene's MotionBlurCamera
 * render again with motionMapShader substituted for shaders tagged "Motionblur".
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostEffectScript : MonoBehaviour
{
    public Material PPMat;
   
    private Camera blurCam;
    public Shader motionMapShader;

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, PPMat);
        blurCam.RenderWithShader(motionMapShader, "Motionblur");
    }
    // Use this for initialization
    void Start ()
    {
        // Start expects a MotionBlurCamera in the scene with a Camera on the same object;
        // OnRenderImage then relies on blurCam.
        MotionBlurCamera mbCam = FindObjectOfType<MotionBlurCamera>();
        blurCam = mbCam.gameObject.GetComponent<Camera>();
    }
	
	// Update is called once per frame
	void Update ()
    {

    }
}
