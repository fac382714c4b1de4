/*
 * Sizes a camera to its parent sprite, renders it into a render texture and binds that texture and
 * the sprite's flip flags to the sprite's material. Awake matches aspect and orthographic size to
 * the sprite bounds, then builds the target. Update keeps the orthographic size in step when the
 * parent's x scale changes.
 */
using UnityEngine;

public class PlatformSlimeTrailCamera : MonoBehaviour
{
    /// <summary>
    /// Multiplies the sprite texture's pixel size; for example, a 512x256 texture at 0.5 gives a
    /// 256x128 target.
    /// </summary>
    [SerializeField] private float ScaleTexture = 1.0f;
    [SerializeField, HideInInspector] private Camera slimeCamera;

    private Camera mainCamera;
    private SpriteRenderer groundRenderer;

    private const string TrailTextureName = "_SlimeRT";

    //Not used in any shaders at the moment, but it's here.
    private const string CameraPosName = "_SlimeCamera_WorldPosition";

    private const string slimeCameraSizeName = "_SlimeCamera_Size";
    private const string mainCameraSizeName = "_MainCamera_Size";
    private const string spriteRendererFlippedName = "_Flip01";
    private float scale = 1.0f;
    private void Awake()
    {
        slimeCamera = GetComponent<Camera>();
        groundRenderer = GetComponentInParent<SpriteRenderer>();
        var bounds = groundRenderer.sprite.bounds;
        // Aspect from the bounds plus a half-height orthographic size frames the sprite exactly.
        slimeCamera.aspect = bounds.size.x / bounds.size.y;
        slimeCamera.orthographicSize = bounds.extents.y;

        mainCamera = Camera.main;
        GenerateRenderTarget();
    }
    private void Update()
    {
        // scale starts at 1, so nothing changes until the x scale differs. Only the x scale is
        // read, and it also drives the vertical size.
        if(groundRenderer != null && groundRenderer.transform.localScale.x != scale)
        {
            scale = groundRenderer.transform.localScale.x;
            slimeCamera.orthographicSize = groundRenderer.sprite.bounds.extents.y * scale;
        }
    }
    private void GenerateRenderTarget()
    {
        //Clearing the non-existent 1600x900 target
        if (slimeCamera.targetTexture != null)
        {
            // Any existing target is destroyed before it is replaced, so the old GPU texture is
            // not left allocated.
            RenderTexture tempTarget = slimeCamera.targetTexture;
            slimeCamera.targetTexture = null;
            DestroyImmediate(tempTarget);
        }

        Camera c = slimeCamera;


        //Creating the runtime targetTexture
        c.targetTexture = new RenderTexture((int)(groundRenderer.sprite.texture.width * ScaleTexture), (int)(groundRenderer.sprite.texture.height * ScaleTexture), 0, RenderTextureFormat.ARGB32);
        // The target has no depth buffer and uses ARGB32, and its size is fixed at creation, so it
        // is not rebuilt in Update.
        c.targetTexture.filterMode = FilterMode.Bilinear;

        Vector4 flipVector;
        // flipX and flipY go to the shader as 1 or 0 in x and y, read once in Awake only.
        flipVector.x = groundRenderer.flipX ? 1 : 0;
        flipVector.y = groundRenderer.flipY ? 1 : 0;
        flipVector.z = 0;
        flipVector.w = 0;
        groundRenderer.material.SetVector(spriteRendererFlippedName, flipVector);
        
        // Accessing material instead of sharedMaterial gives this renderer its own instance, so
        // each ground sprite gets its own trail texture.
        groundRenderer.material.SetTexture(TrailTextureName, slimeCamera.targetTexture);
    }
}
