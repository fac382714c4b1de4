/*
 * Starts an animation on the object's SpriteAnimator when Init is called and does nothing per
 * tick. Self-destruct takes precedence over self-deactivate, which takes precedence over chaining
 * into animationOnEnd; with none of these set the animation simply begins.
 */
using UnityEngine;
using BoplFixedMath;

[RequireComponent(typeof(SpriteAnimator))]
public class PlayAnimation : MonoUpdatable
{
    public string animationToPlay;
    public string animationOnEnd;
    public AnimationData data;
    public bool SelfDestructOnAnimationEnd;
    public bool SelfDeactivateOnAnimationEnd;
    
    void Awake()
    {
        Updater.RegisterUpdatable(this);
    }
    void SelfDestruct()
    {
        Updater.DestroyFix(gameObject);
    }
    public override void Init()
    {
        SpriteAnimator anim = GetComponent<SpriteAnimator>();
        if (SelfDestructOnAnimationEnd)
        {
            anim.beginAnimThenDoAction(data.GetAnimation(animationToPlay), SelfDestruct);
        }
        else if (SelfDeactivateOnAnimationEnd)
        {
            anim.beginAnimThenDoAction(data.GetAnimation(animationToPlay), () => { gameObject.SetActive(false); });
        }
        else if (!string.IsNullOrEmpty(animationOnEnd))
        {
            anim.beginAnimThenPlayAnim(data.GetAnimation(animationToPlay), data.GetAnimation(animationOnEnd));
        }
        else
        {
            anim.beginAnimation(data.GetAnimation(animationToPlay));
        }
        // Cleared only after the chosen animation has been started.
        anim.childAnimationSuffix = string.Empty;
    }

    public override void UpdateSim(Fix SimDeltaTime)
    {
    }

    /// <summary>
    /// Reports false; UpdateSim is empty, so all work happens in Init.
    /// </summary>
    public override bool IsEnabled()
    {
        return false;
    }
}
