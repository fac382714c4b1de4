/*
 * Keeps a rounded-rectangle platform's physics, sprite and attachments in line with its size. Each
 * sim step re-applies the collider's extents and bevel through ResizePlatform, which recalculates
 * mass and inertia, scales the sprite, rescales attached children and feeds the shader. Once
 * RemovePlatform has taken a snapshot of the size, steps instead shrink the platform along
 * RemoveAnimation and destroy it when the curve ends.
 */
using BoplFixedMath;
using UnityEngine;

[RequireComponent(typeof(StickyRoundedRectangle))]
public partial class ResizablePlatform : MonoUpdatable
{
    private StickyRoundedRectangle StickyRect;
    private DPhysicsRoundedRect rr;

    private BoplBody body;

    private FixTransform fixTrans;

    private SpriteRenderer spriteRen;

    private AnimateVelocity animVel;

    public Fix MassPerArea = 0.05f;

    public AnimationCurveFixed RemoveAnimation;

    private ShakablePlatform shakablePlatform;

    private Fix oBevelRadius;
    private Fix oRHeight;
    private Fix oRWidth;

    private bool isBeingRemoved = false;

    private Fix timePassed = 0;
    private void Awake()
    {
        Updater.RegisterUpdatable(this);

        StickyRect = GetComponent<StickyRoundedRectangle>();
        rr = GetComponent<DPhysicsRoundedRect>();
        spriteRen = GetComponent<SpriteRenderer>();
        animVel = GetComponent<AnimateVelocity>();
        body = GetComponent<BoplBody>();
        shakablePlatform = GetComponent<ShakablePlatform>();
        fixTrans = GetComponent<FixTransform>();
    }

    public override void Init(){}

    public void ResizePlatform(Fix rHeight, Fix rWidth, Fix bevelRadius, bool resizeChildren = true)
    {
        // Adds a base of 10 to the area-based mass: area 20 at 0.05 per unit gives mass 11 and an
        // inverse mass of about 0.091.
        body.InverseMass = Fix.One / (10f + MassPerArea * StickyRect.rr.PlatformArea(rHeight, rWidth, bevelRadius));
        body.InverseMomentOfInertia = Fix.One / rr.ApproximateMOI(rWidth, rHeight, bevelRadius);


        StickyRect.rr.CalcExtents();
        var _ = StickyRect.rr.radius;
        StickyRect.rr.radius = bevelRadius;
        StickyRect.rr.SetExtents(new Vec2(rWidth, rHeight));

        float tWidth = spriteRen.sprite.texture.width / spriteRen.sprite.pixelsPerUnit;
        float tHeight = spriteRen.sprite.texture.height / spriteRen.sprite.pixelsPerUnit;
        // rWidth and rHeight are half extents without the bevel: rWidth 2 with bevel 0.5 gives a
        // full width of 5. The larger axis below sets one uniform scale.
        float trueWidth = (float)bevelRadius * 2 + (float)rWidth * 2;
        float trueWidth2 = (float)bevelRadius * 2 + (float)rHeight * 2;
        float trueSize = (float)trueWidth * tWidth;
        float trueSize2 = (float)trueWidth2 * tHeight;
        float finalTrueSize = Mathf.Max(trueSize, trueSize2);
        Vector2 oldLocalScale = transform.localScale;
        transform.localScale = new Vector3(finalTrueSize, finalTrueSize, 1f);
        fixTrans.startScale = new Vector3(finalTrueSize / (float)fixTrans.Scale, finalTrueSize / (float)fixTrans.Scale, 1f);
        // Rotation resistance grows with the aspect ratio and never drops below 1: a square gives
        // 4.5 - 4 = 0.5, raised to 1, while a 2:1 shape gives 9 - 4 = 5.
        Fix x2 = (rWidth + bevelRadius) / (rHeight + bevelRadius);
        animVel.rotationResistence = Fix.Max(Fix.Max(x2, Fix.One / x2) * 4.5f - 4f, 1f);

        if (resizeChildren)
        {
            var transformChildCount = transform.childCount;
            for (var i = 0; i < transformChildCount; i++)
            {
                var gameObject = transform.GetChild(i).gameObject;
                var platformAttachable = gameObject.GetComponent<IPlatformAttachable>();
                if (platformAttachable != null)
                {
                    // Multiplying by the old scale and dividing by the new one keeps each attached
                    // child's world size: old 2, new 4 and child scale 1 give 0.5.
                    var localScaleX = gameObject.transform.localScale.x * oldLocalScale.x / finalTrueSize;
                    var localScaleY = gameObject.transform.localScale.y * oldLocalScale.y / finalTrueSize;
                    gameObject.transform.localScale = new Vector3(localScaleX, localScaleY, 1f);

                    var collider = gameObject.GetComponent<IPhysicsCollider>();
                    if (collider != null && !collider.IsDestroyed)
                    {
                        var ft = collider.GetPhysicsParent().fixTrans;
                        ft.startScale = new Vector3((float)localScaleX / (float)ft.Scale, (float)localScaleY / (float)ft.Scale, 1f);
                    }
                    
                    // Runs after the new scale is set, so repositioning sees the resized platform.
                    platformAttachable.RepositionOnParent();
                }
            }
        }
        spriteRen.material.SetFloat("_Scale", transform.localScale.x);
        spriteRen.material.SetFloat("_BevelRadius", (float)bevelRadius);
        spriteRen.material.SetFloat("_RHeight", (float)rHeight);
        spriteRen.material.SetFloat("_RWidth", (float)rWidth);
        // ShakablePlatform swaps in another material during a shake and restores its original
        // afterwards, so the original gets the same parameters and shows the right size once
        // restored.
        if (shakablePlatform != null && shakablePlatform.Original() != null)
        {
            shakablePlatform.Original().SetFloat("_Scale", transform.localScale.x);
            shakablePlatform.Original().SetFloat("_BevelRadius", (float)bevelRadius);
            shakablePlatform.Original().SetFloat("_RHeight", (float)rHeight);
            shakablePlatform.Original().SetFloat("_RWidth", (float)rWidth);
        }
        StickyRect.UpdateBounds();
    }

    public void RemovePlatform()
    {
        isBeingRemoved = true;
        var ext = StickyRect.rr.CalcExtents();
        oBevelRadius = StickyRect.rr.radius;
        oRHeight = ext.y;
        oRWidth = ext.x;
    }

    public Vec2 RectangleApproximation()
    {
        var ext = rr.CalcExtents();
        // Half extents with the bevel radius added on each axis.
        return new Vec2(ext.x + rr.radius, ext.y + rr.radius);
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        if (isBeingRemoved)
        {
            // The curve is sampled before time advances, and the object is destroyed once
            // timePassed reaches the last key's time.
            Fix curveT = RemoveAnimation.Evaluate(timePassed);
            if (timePassed >= RemoveAnimation.keys[RemoveAnimation.keys.Length - 1].time)
            {
                Updater.DestroyFix(gameObject);
            }
            else
            {
                // Advances by the fixed step scaled by player time, not by simDeltaTime.
                timePassed += GameTime.FixedTimeStep * GameTime.PlayerTimeScale;
                // A curve value of 1 keeps the recorded size; 0 shrinks every dimension to 0.1.
                ResizePlatform(Fix.Lerp(0.1f, oRHeight, curveT), Fix.Lerp(0.1f, oRWidth, curveT), Fix.Lerp(0.1f, oBevelRadius, curveT));
            }
        }
        else
        {
            // Re-applied every step so changes made directly to the collider's extents or radius
            // reach mass, sprite and children.
            var ext = rr.CalcExtents();
            ResizePlatform(ext.y, ext.x, rr.radius);
        }
    }
}
