/*
 * Resizes a platform over simulation time from three fixed-point curves. Each value is floored at
 * 2.5, multiplied by the ground body's scale and passed to ResizablePlatform. Init applies the
 * size for the current elapsed time, and each UpdateSim first advances that time by the scaled
 * delta.
 */
using UnityEngine;
using BoplFixedMath;

[RequireComponent(typeof(ResizablePlatform))]
public class AnimatePlatformSize : MonoUpdatable
{
    public AnimationCurveFixed heightCurve;
    public AnimationCurveFixed widthCurve;
    public AnimationCurveFixed radiusCurve;

    ResizablePlatform resizablePlatform;

    StickyRoundedRectangle srr;
    SpriteRenderer spriteRen;
    Fix timePassed;

    void Awake()
    {
        Updater.RegisterUpdatable(this);
        spriteRen = GetComponent<SpriteRenderer>();
        srr = GetComponent<StickyRoundedRectangle>();
        resizablePlatform = GetComponent<ResizablePlatform>();
    }

    public override void Init()
    {
        UpdateSize();
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        timePassed += simDeltaTime * GameTime.PlayerTimeScale;

        UpdateSize();
    }

    void UpdateSize()
    {
        Fix scale = srr.GetGroundBody().Scale;
        // Example: scale 2 and a curve value of 1 give 2 * max(1, 2.5) = 5.
        Fix height = scale * Fix.Max(heightCurve.Evaluate(timePassed), (Fix)2.5f);
        Fix width = scale * Fix.Max(widthCurve.Evaluate(timePassed), (Fix)2.5f);
        Fix radius = scale * Fix.Max(radiusCurve.Evaluate(timePassed), (Fix)2.5f);
        resizablePlatform.ResizePlatform(height, width, radius, true);
    }
}
