/*
 * Plays a VideoPlayer into a RenderTexture sized to the current clip and bound as the sprite
 * material's _Tex, and sets the material's _ColorBlend from fadeoutAnimation01 each frame. The
 * curve's last key time, called half, splits the timer: with swapVideo set, the curve plays up to
 * half, and playback restarts once the player is prepared; otherwise the blend is one minus the
 * curve offset by half.
 */
using UnityEngine;
using UnityEngine.Video;

public class VideoHandler : MonoBehaviour
{
    public VideoClip[] clips;
    int currentClip;
    VideoPlayer vp;
    SpriteRenderer spriteRen;

    RenderTexture renderTarget;

    public AnimationCurve fadeoutAnimation01;
    float timeSinceVideoSwap;
    bool swapVideo;

    void Awake()
    {
        vp = GetComponent<VideoPlayer>();
        spriteRen = GetComponent<SpriteRenderer>();

        currentClip = 0;
        vp.clip = clips[0];
        GenerateRenderTarget();
        vp.targetTexture = renderTarget;
        vp.Play();
        swapVideo = false;
        // Starting the timer at half makes the non-swap branch evaluate the curve from time zero
        // on the first frame.
        float half = fadeoutAnimation01.keys[fadeoutAnimation01.length - 1].time;
        timeSinceVideoSwap = half;
        
    }

    // Update is called once per frame
    void Update()
    {
        float half = fadeoutAnimation01.keys[fadeoutAnimation01.length - 1].time;
        if (swapVideo)
        {
            if (timeSinceVideoSwap < half)
            {
                spriteRen.material.SetFloat("_ColorBlend", fadeoutAnimation01.Evaluate(timeSinceVideoSwap));
            }
            else
            {
                if (vp.isPrepared)
                {
                    swapVideo = false;
                    vp.targetTexture = renderTarget;
                    vp.Play();
                }
            }
        }
        if (!swapVideo)
        {
            // With a curve rising from 0 to 1 over one second, half is 1, so blend is 1 at t=1 and
            // falls to 0 by t=2; Clamp01 keeps out-of-range curve values from pushing blend
            // outside 0 to 1.
            float blend = 1f - Mathf.Clamp01(fadeoutAnimation01.Evaluate(timeSinceVideoSwap - half));
            spriteRen.material.SetFloat("_ColorBlend", blend);
        }
        timeSinceVideoSwap += Time.deltaTime;
        
    }

    void GenerateRenderTarget()
    {
        if (renderTarget != null)
        {
            RenderTexture rt = renderTarget;
            renderTarget = null;
            // The old texture is released before one sized for the current clip replaces it.
            DestroyImmediate(rt);
        }
        VideoClip clip = clips[currentClip];
        renderTarget = new RenderTexture((int)clip.width, (int)clip.height, 0, RenderTextureFormat.ARGB32);
        renderTarget.filterMode = FilterMode.Bilinear;
        spriteRen.material.SetTexture("_Tex", renderTarget);
    }

}
