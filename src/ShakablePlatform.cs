/*
 * Shakes a platform body by replacing last step's random offset with a new one each sim step,
 * optionally scaled by a curve and shown with a temporary material. AddShake starts a shake and
 * UpdateSim runs it for its duration, then restores the original material and clears the shake
 * state.
 */
using BoplFixedMath;
using UnityEngine;
using UnityEngine.U2D;

[RequireComponent(typeof(StickyRoundedRectangle))]
public partial class ShakablePlatform : MonoUpdatable
{
    private StickyRoundedRectangle surface;

    /// <summary>
    /// Taken in Awake and restored at the end of each shake; ResizablePlatform also writes its size
    /// parameters to it.
    /// </summary>
    private Material originalMaterial;

    private SpriteRenderer spriteRen;

    private SpriteMask spriteMask;

    private DPhysicsRoundedRect rr;

    private Fix overshootMagnitude;

    private Vec2 originalPosition;

    private Vec2 homePosition;

    private BoplBody body;

    public Fix basicShakeStr = 1;

    private Fix extraShake = 1;

    private Fix t = Fix.Zero;

    private Fix duration = Fix.Zero;

    private Fix shakeAmount = Fix.Zero;

    private Vec2 prevRandVector = Vec2.zero;

    private int currentShakePriority = 0;

    private AnimationCurveFixed shakeCurve = null;

    bool IsInitialized;

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        rr = GetComponent<DPhysicsRoundedRect>();
        surface = GetComponent<StickyRoundedRectangle>();
        spriteRen = GetComponent<SpriteRenderer>();
        originalMaterial = GetComponent<SpriteRenderer>().material;
        spriteMask = GetComponent<SpriteMask>();
        body = GetComponent<BoplBody>();

    }

    public Material Original()
    {
        return originalMaterial;
    }
    
    public Fix CurrentShakePriority
    {
        get
        {
            return currentShakePriority;
        }
    }

    /// <summary>
    /// Replaces any running shake outright and restarts its clock; the priority is only stored and
    /// exposed through CurrentShakePriority.
    /// </summary>
    public void AddShake(Fix duration, Fix shakeAmount, int shakePriority = 1, Material newMaterialDuringShake = null, AnimationCurveFixed shakeCurve = null)
    {
        this.duration = duration;
        t = Fix.Zero;
        currentShakePriority = shakePriority;
        this.shakeCurve = shakeCurve;
        this.shakeAmount = shakeAmount;

        if (newMaterialDuringShake != null)
        {
            spriteRen.material = newMaterialDuringShake;
        }
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        if (t < duration)
        {
            t += simDeltaTime * GameTime.PlayerTimeScale;
            if (shakeCurve == null)
            {
                shake(shakeAmount);
            }
            else
            {
                // The curve is sampled after t advances, so its first value is read one step in.
                shake(shakeCurve.Evaluate(t) * shakeAmount);
            }

            if (t >= duration)
            {
                currentShakePriority = 0;
                spriteRen.material = originalMaterial;
                t = Fix.Zero;
                duration = Fix.Zero;
                shakeAmount = Fix.Zero;
                shakeCurve = null;
            }
        }
    }

    public void SetHomePosition(Vec2 newHomePosition)
    {
        homePosition = newHomePosition;
    }

    public override void Init()
    {
        // Only the first Init records the resting position.
        if(IsInitialized) return;
        originalPosition = body.position;
        homePosition = originalPosition;
        surface = GetComponent<StickyRoundedRectangle>();
        surface?.UpdateBounds();
        currentShakePriority = 0;
        IsInitialized = true;
    }

    private void shake(Fix burningShake)
    {
        Vec2 randomVector = Updater.RandomInsideUnitCircle() * burningShake;
        // Removing the previous offset before adding the new one stops the body from drifting:
        // previous (0.2, 0) and new (-0.1, 0.3) move it by (-0.3, 0.3), leaving the net offset
        // equal to the new vector.
        body.position = body.position - prevRandVector + randomVector;
        prevRandVector = randomVector;
    }
}
