/*
 * Overlays a flare sprite on a target renderer. Init places it and activates it; after that,
 * Update keeps it on the target sprite's centre, rotation and size and fades its alpha along
 * `opacityAnim01`. It deactivates itself when the curve's duration has passed or the target is
 * gone.
 */
using UnityEngine;
using BoplFixedMath;

public class GrowthFlare : MonoBehaviour
{
    public AnimationCurve opacityAnim01;
    SpriteRenderer target;
    float timePassed;
    SpriteRenderer spriteRen;
    float startOpacity;
    public float flareSize = 1;
    ResizablePlatform resizable;
    private void Awake()
    {
        spriteRen = GetComponent<SpriteRenderer>();
        // The prefab's own alpha is kept as the ceiling that the curve scales.
        startOpacity = spriteRen.color.a;
    }
    public void Init(SpriteRenderer tar)
    {
        target = tar;
        // Converts the sprite's pixel pivot into a fraction of the sprite size. The offset from
        // the pivot to the centre is then scaled into world units. For a 100-pixel-wide sprite at
        // 100 pixels per unit with its pivot at 0, the x offset is 0.5 times the x scale.
        Vector2 pivotNorm = target.sprite.pivot;
        pivotNorm.x /= target.sprite.bounds.size.x * target.sprite.pixelsPerUnit;
        pivotNorm.y /= target.sprite.bounds.size.y * target.sprite.pixelsPerUnit;
        Vector2 pos = new Vector2(0.5f, 0.5f) - pivotNorm;
        pos.x *= target.sprite.bounds.size.x * target.transform.localScale.x;
        pos.y *= target.sprite.bounds.size.y * target.transform.localScale.y;
        transform.position = target.transform.position + new Vector3(pos.x, pos.y);
        transform.rotation = target.transform.rotation;
        timePassed = 0;
        gameObject.SetActive(true);
        resizable = tar.GetComponent<ResizablePlatform>();
    }
    void Update()
    {
        // A destroyed target also compares equal to null here, so the flare hides.
        if(target == null)
        {
            gameObject.SetActive(false);
            return;
        }
        Vector2 pivotNorm = target.sprite.pivot;
        pivotNorm.x /= target.sprite.bounds.size.x * target.sprite.pixelsPerUnit;
        pivotNorm.y /= target.sprite.bounds.size.y * target.sprite.pixelsPerUnit;
        Vector2 pos = new Vector2(0.5f, 0.5f) - pivotNorm;
        pos.x *= target.sprite.bounds.size.x * target.transform.localScale.x;
        pos.y *= target.sprite.bounds.size.y * target.transform.localScale.y;
        // Unlike Init, this rotates the offset by the target's rotation.
        transform.position = target.transform.position + target.transform.rotation * (Vector3)pos;
        transform.rotation = target.transform.rotation;
        float xs = target.sprite.bounds.size.x * target.transform.localScale.x * flareSize;
        float ys = target.sprite.bounds.size.y * target.transform.localScale.y * flareSize;
        // Resizable platforms size the flare from their rectangle approximation times 2.5 instead
        // of from their sprite bounds.
        if(resizable)
        {
            var rec = resizable.RectangleApproximation();
            xs = (float)rec.x * flareSize * 2.5f;
            ys = (float)rec.y * flareSize * 2.5f;
        }
        transform.localScale = new Vector3(xs, ys, 1);
        // The fade runs in player game time, so it slows when the player's time scale drops.
        timePassed += Time.deltaTime * (float)GameTime.PlayerTimeScale;
        if (timePassed > Tools.Duration(opacityAnim01))
        {
            gameObject.SetActive(false);
            return;
        }
        float amt = opacityAnim01.Evaluate(timePassed);

        spriteRen.color = new Color(spriteRen.color.r, spriteRen.color.g, spriteRen.color.b, amt * startOpacity);
    }
}
