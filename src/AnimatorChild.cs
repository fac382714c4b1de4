/*
 * Copies the parent SpriteAnimator's current frame index onto this child's SpriteRenderer each
 * frame, using the animation named animationNamePrefix followed by the parent's
 * childAnimationSuffix.
 */
using UnityEngine;

public class AnimatorChild : MonoBehaviour
{

    public AnimationData data;

    public string animationNamePrefix;

    SpriteAnimator spriteAnim;
    SpriteRenderer spriteRen;

    void Awake()
    {
        spriteAnim = transform.GetComponentInParent<SpriteAnimator>();
        spriteRen = GetComponent<SpriteRenderer>();
    }


    void Update()
    {
        // A null suffix leaves the last assigned sprite showing.
        if (spriteAnim.childAnimationSuffix == null)
        {
            return;
        }
        string animationName = animationNamePrefix + spriteAnim.childAnimationSuffix;
        int spriteIndex = spriteAnim.CurrentSpriteIndex();
        SpriteFrame[] frames = data.GetAnimation(animationName);
        spriteRen.sprite = frames[spriteIndex].sprite;
        
    }
}
