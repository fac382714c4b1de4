/*
 * Gives the attached camera a new 4096×2048 render texture at Start and publishes it as the global
 * shader texture "_SlimeTrailRT". Every frame it then republishes the trail camera's world
 * position, its orthographic size and the main camera's orthographic size as shader globals, so
 * that shaders reading the texture can keep their mapping to the world in step with both cameras.
 */
using UnityEngine;

public class SlimeTrailCamera : MonoBehaviour
{
	[SerializeField]
	[HideInInspector]
	private Camera trailCamera;

	private const string globalTextureName = "_SlimeTrailRT";

	private const string globalCameraPosName = "_SlimeCameraWorldPosition";

	private const string slimeCameraSizeName = "_SlimeCameraSize";

	private const string mainCameraSizeName = "_MainCameraSize";

	private void Start()
	{
		GenerateRenderTarget();
	}

	private void GenerateRenderTarget()
	{
		trailCamera = GetComponent<Camera>();
		// An existing target texture is detached from the camera before it is destroyed, and only
		// then replaced.
		if (trailCamera.targetTexture != null)
		{
			RenderTexture targetTexture = trailCamera.targetTexture;
			trailCamera.targetTexture = null;
			Object.DestroyImmediate(targetTexture);
		}
		trailCamera.targetTexture = new RenderTexture(4096, 2048, 24, RenderTextureFormat.ARGB32);
		trailCamera.targetTexture.filterMode = FilterMode.Trilinear;
		Shader.SetGlobalTexture("_SlimeTrailRT", trailCamera.targetTexture);
		// Calling this here means the position and size globals are set in the same frame as the
		// texture, not a frame later.
		UpdateVolatileShaderGlobals();
	}

	private void UpdateVolatileShaderGlobals()
	{
		Shader.SetGlobalVector("_SlimeCameraWorldPosition", trailCamera.transform.position);
		Shader.SetGlobalFloat("_SlimeCameraSize", trailCamera.orthographicSize);
		Shader.SetGlobalFloat("_MainCameraSize", Camera.main.orthographicSize);
	}

	private void Update()
	{
		UpdateVolatileShaderGlobals();
	}
}
