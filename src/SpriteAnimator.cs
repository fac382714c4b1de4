/*
 * Sets a SpriteRenderer's sprite and flip flags on each simulation step, in one of several modes
 * picked by the begin methods. The modes are: a frame list that loops or hands over to a queued
 * list and callback; frames picked by a body's vertical speed or by both speeds; frames picked by
 * its rotation; or a grid that walks rows toward a target row while playing each row once. Every
 * begin method sets animType, which UpdateAnimations dispatches on, and resets or sets the shared
 * counters the modes reuse. Frame durations count simulation steps, and a negative duration plays
 * the same length mirrored. While time is stopped, nothing advances unless the owning player is
 * protected from the stop and AlwaysStopDuringTimeStop is off.
 */
using System;
using BoplFixedMath;
using UnityEngine;
[RequireComponent(typeof(SpriteRenderer))]
public class SpriteAnimator : MonoUpdatable
{

    /// <summary>
    /// True only for the looped step on which a queued animation took over; each looped step clears
    /// it first.
    /// </summary>
    public bool swappedAnimationThisUpdate
    {
        get { return swappedAnim; }
    }
    private IPlayerIdHolder idHolder;

    /// <summary>
    /// Frames for the looped and rotation modes, and the fallback loop for the vertical-speed mode.
    /// </summary>
    private SpriteFrame[] currentAnim;

    private int currentSpriteIndex = 0;

    [NonSerialized] public SpriteRenderer spriteRen;

    /// <summary>
    /// Steps spent so far on the current frame.
    /// </summary>
    private int currentSpritePos = 0;

    public int defaultFrameDuration = 10;
    int fps = 60;
    AnimationType animType;
    SpriteFrame[] nextAnim;
    bool swappedAnim;
    /// <summary>
    /// Runs when the looped animation finishes; the speed modes call it on every step that lands on
    /// a row's last entry.
    /// </summary>
    Action animationSwappedCallBack;
    SpeedContainer animatedBody;
    VelocityFrame[][] currentVAnim;
    Animation2DFrame[] animation2D;
    /// <summary>
    /// Steps spent so far on the current row in grid mode.
    /// </summary>
    int currentSpritePosY;
    bool anim2DGoingRight;
    int anim2DtargetAnim;

    /// <summary>
    /// Upper bounds of the x-speed bands; minXSpeed is the lower bound of the first band.
    /// </summary>
    Fix[] XSpeeds;
    Fix minXSpeed;
    /// <summary>
    /// Steps between re-picking the row from the x speed.
    /// </summary>
    int animationSwapTiming;

    /// <summary>
    /// When set, the step on which the animation finishes draws nothing new, so the last frame
    /// stays up while the callback runs.
    /// </summary>
    bool callBackOnLastFrame = false;
    public bool AlwaysStopDuringTimeStop;
    public override void Init()
    {

    }

    public void Awake()
    {
        Updater.RegisterUpdatable(this);
        spriteRen = GetComponent<SpriteRenderer>();
        currentSpritePos = 0;
        currentSpriteIndex = 0;
        idHolder = GetComponentInParent<IPlayerIdHolder>();
    }
    public override void UpdateSim(Fix deltaTime)
    {

        // With no player id holder, or with AlwaysStopDuringTimeStop set, the animation freezes
        // for the whole stop.
        if (GameTime.IsTimeStopped())
        {
            if (idHolder != null)
            {
                if (!AlwaysStopDuringTimeStop)
                {
                    Player p = PlayerHandler.Get().GetPlayer(idHolder.GetPlayerId());
                    if (p != null && p.isProtectedFromTimeStop)
                    {
                        UpdateAnimations();
                    }
                }
            }
            return;
        }

        UpdateAnimations();
    }
    public void UpdateAnimations()
    {

        // speedMapX has no case here, so it does nothing.
        switch (animType)
        {
            case AnimationType.looped:
                loopedAnimation();
                break;
            case AnimationType.speedMapY:
                speedBasedAnimation();
                break;
            case AnimationType.speedMapXY:
                speedBasedXYAnimation();
                break;
            case AnimationType.rotationMap:
                rotationAnimation();
                break;
            case AnimationType.nonlooped2D:
                Animation2D();
                break;
            default:
                break;
        }

    }

    private void SetFirstFrame(AnimationType type)
    {

        // Picks the branch from the animType field, which each caller sets before calling.
        switch (animType)
        {
            case AnimationType.looped:
                spriteRen.sprite = currentAnim[0].sprite;
                spriteRen.flipX = currentAnim[0].frameDuration < 0;
                break;
            case AnimationType.speedMapY:
                speedBasedAnimation();
                break;
            case AnimationType.rotationMap:
                rotationAnimation();
                break;
            case AnimationType.nonlooped2D:
                spriteRen.sprite = animation2D[currAnimIndex].animation[currentSpriteIndex].sprite;
                break;
            default:
                break;
        }
    }

    private void rotationAnimation()
    {
        // In this mode the absolute frame durations are summed and compared with the rotation
        // shifted by 45 and taken modulo 360.
        int offset = 45;

        Fix rot = (animatedBody.rotation + offset) % 360;
        int anim = 0;
        Fix totRot = Fix.Zero;
        int i = 0;

        for (i = 0; i < currentAnim.Length; i++)
        {
            totRot += Fix.Abs(currentAnim[i].frameDuration);

            if (totRot > rot)
            {
                // The chosen frame is the one before the band that passes rot. For example, four
                // widths of 90 and a rotation of 50 give rot 95, passed at index 1, so frame 0 is
                // shown; a rotation of 0 gives rot 45, passed at index 0, which wraps to the last
                // frame.
                anim = i - 1;
                if (anim < 0)
                {
                    anim = currentAnim.Length - 1;
                }

                break;
            }


        }
        // If no running sum passes rot, the last frame is used.
        if (i == currentAnim.Length)
        {
            anim = currentAnim.Length - 1;
        }

        spriteRen.sprite = currentAnim[anim].sprite;

        if (currentAnim[anim].frameDuration < 0)
        {
            spriteRen.flipY = true;
            return;
        }
        spriteRen.flipY = false;
    }

    /// <summary>
    /// The caller must keep the index inside the current animation, since the next step reads it
    /// directly.
    /// </summary>
    public void SkipToSpriteOfIndex(int index)
    {
        currentSpriteIndex = index;
        currentSpritePos = 0;
    }
    private void loopedAnimation()
    {
        if (currentAnim == null)
        {
            return;
        }
        currentSpritePos++;
        swappedAnim = false;
        bool finished = false;
        // Skips as many frames as the step count has passed. For example, durations 2 and 3 show
        // frame 0 for steps 1-2 and frame 1 for steps 3-5, then wrap to frame 0 on step 6 with one
        // step already counted.
        for (int i = currentSpriteIndex; i < currentAnim.Length; i++)
        {
            int absFrameDuration = System.Math.Abs(currentAnim[currentSpriteIndex].frameDuration);
            if (currentSpritePos <= absFrameDuration)
            {
                break;
            }

            currentSpritePos -= absFrameDuration;
            currentSpriteIndex++;
            if (currentSpriteIndex >= currentAnim.Length)
            {
                finished = true;
                currentSpriteIndex = 0;
                if (nextAnim != null)
                {
                    currentAnim = nextAnim;
                    nextAnim = null;
                    swappedAnim = true;
                }
            }
        }

        if (!callBackOnLastFrame || !finished)
        {
            spriteRen.sprite = currentAnim[currentSpriteIndex].sprite;
            spriteRen.flipX = currentAnim[currentSpriteIndex].frameDuration < 0;
        }

        if (finished)
        {
            if (animationSwappedCallBack != null)
            {
                // Cleared before the call, so it fires once, and a callback that starts a new
                // animation with its own callback keeps that new one.
                Action a = animationSwappedCallBack;
                animationSwappedCallBack = null;
                a();
            }
        }
    }

    private void speedBasedAnimation()
    {
        // Only row 0 of currentVAnim is used in this mode.
        currAnimIndex = 0;
        Fix speed = animatedBody.velocity.y;
        VelocityFrame[] anim = currentVAnim[currAnimIndex];
        int speedTarget = 0;
        int i = 0;
        for (i = 0; i < anim.Length; i++)
        {
            // Picks the first entry whose range holds the vertical speed.
            if (speed >= anim[i].speedFrom && speed <= anim[i].speedTo)
            {
                speedTarget = i;
                break;
            }

        }

        // Speeds above the first entry's range always show entry 0; any other miss falls back to
        // the looped currentAnim.
        if (speed > anim[0].speedTo)
        {
            speedTarget = 0;
        }
        else if (i >= anim.Length) //no match means default = looped anim
        {
            loopedAnimation();
            return;
        }

        // Landing on the last entry draws it and runs the callback, which is not cleared, so the
        // callback repeats on every such step.
        if (speedTarget >= anim.Length - 1)
        {
            spriteRen.sprite = anim[anim.Length - 1].sprite;
            if (animationSwappedCallBack != null)
            {
                animationSwappedCallBack();
            }
            return;
        }
        speedTarget = Mathf.Min(speedTarget, anim.Length - 1);
        speedTarget = Mathf.Max(speedTarget, 0);
        spriteRen.sprite = currentVAnim[currAnimIndex][speedTarget].sprite;
    }

    public void Setanim2DtargetAnim(int x)
    {
        anim2DtargetAnim = x;
    }
    private void Animation2D()
    {
        if (animation2D == null)
        {
            return;
        }


        //y animation index
        if (currAnimIndex < anim2DtargetAnim)
        {
            // Rows step one at a time toward anim2DtargetAnim, each row holding for the absolute
            // value of its own frameDuration in steps; the column counters are not reset when the
            // row changes.
            currentSpritePosY++;
            for (int i = currAnimIndex; i < anim2DtargetAnim; i++)
            {
                int absFrameDuration = System.Math.Abs(animation2D[currAnimIndex].frameDuration);
                if (currentSpritePosY <= absFrameDuration)
                {
                    break;
                }

                currentSpritePosY -= absFrameDuration;
                currAnimIndex++;
                if (currAnimIndex >= animation2D.Length)
                {
                    currAnimIndex = animation2D.Length - 1;

                }
            }

        }
        else if (currAnimIndex > anim2DtargetAnim)
        {
            currentSpritePosY++;

            while (currAnimIndex > anim2DtargetAnim)
            {
                int absFrameDuration = System.Math.Abs(animation2D[currAnimIndex].frameDuration);
                if (currentSpritePosY <= absFrameDuration)
                {

                    break;
                }

                currentSpritePosY -= absFrameDuration;
                currAnimIndex--;
                if (currAnimIndex >= animation2D.Length)
                {
                    currAnimIndex = animation2D.Length - 1;

                }
            }

        }

        //x animation index
        if (currentSpriteIndex != animation2D[currAnimIndex].animation.Length - 1)
        {
            // Steps are counted only until the row's last column, where the frame then stays, so
            // each row plays once instead of looping.
            currentSpritePos++;
        }
        // Columns advance the same way as looped frames but clamp at the last column.
        for (int i = currentSpriteIndex; i < animation2D[currAnimIndex].animation.Length; i++)
        {
            int absFrameDuration = System.Math.Abs(animation2D[currAnimIndex].animation[currentSpriteIndex].frameDuration);
            if (currentSpritePos <= absFrameDuration)
            {
                break;
            }

            currentSpritePos -= absFrameDuration;
            currentSpriteIndex++;
            if (currentSpriteIndex >= animation2D[currAnimIndex].animation.Length)
            {
                currentSpriteIndex = animation2D[currAnimIndex].animation.Length - 1;
            }
        }


        // A negative duration on either the row or the frame mirrors the sprite.
        if (animation2D[currAnimIndex].frameDuration < 0 || animation2D[currAnimIndex].animation[currentSpriteIndex].frameDuration < 0)
        {
            spriteRen.flipX = true;
        }
        else
        {
            spriteRen.flipX = false;
        }

        spriteRen.sprite = animation2D[currAnimIndex].animation[currentSpriteIndex].sprite;
    }

    /// <summary>
    /// True when the current row index is in the upper half of currentVAnim; for example, rows 2
    /// and 3 out of 4.
    /// </summary>
    public bool XYAnimIsLeftOfMidPoint()
    {
        return currAnimIndex >= currentVAnim.Length / 2;
    }

    int currAnimIndex = 0;
    int curr2DAnimPos = 0;
    private void speedBasedXYAnimation()
    {

        // Counts steps since the last row choice.
        curr2DAnimPos++;
        bool animSwapTiming = curr2DAnimPos >= animationSwapTiming;

        Fix speedX = animatedBody.velocity.x;
        if (animSwapTiming)
        {
            // Bands run from minXSpeed to XSpeeds[0], then from each bound to the next. For
            // example, minXSpeed -10 and XSpeeds -2, 2, 10 put an x speed of 3 in row 2, and a
            // speed outside every band keeps the previous row.
            Fix lastXSpeedFrom = minXSpeed;
            for (int i = 0; i < XSpeeds.Length; i++)
            {
                if (speedX >= lastXSpeedFrom && speedX <= XSpeeds[i])
                {

                    currAnimIndex = i;
                    break;
                }
                lastXSpeedFrom = XSpeeds[i];
            }
            currAnimIndex = Mathf.Min(currAnimIndex, currentVAnim.Length - 1);
            currAnimIndex = Mathf.Max(currAnimIndex, 0);

            curr2DAnimPos = 0;
        }

        Fix speedY = animatedBody.velocity.y;
        VelocityFrame[] anim = currentVAnim[currAnimIndex];
        // The column comes from the vertical speed as in speedBasedAnimation, but a miss keeps the
        // previous column instead of falling back.
        for (int i = 0; i < anim.Length; i++)
        {
            if (speedY >= anim[i].speedFrom && speedY <= anim[i].speedTo)
            {
                currentSpriteIndex = i;
                break;
            }
        }

        if (currentSpriteIndex >= anim.Length - 1)
        {
            spriteRen.sprite = anim[anim.Length - 1].sprite;
            if (animationSwappedCallBack != null)
            {
                animationSwappedCallBack();
            }
            return;
        }

        currentSpriteIndex = Mathf.Min(currentSpriteIndex, anim.Length - 1);
        currentSpriteIndex = Mathf.Max(currentSpriteIndex, 0);
        spriteRen.sprite = currentVAnim[currAnimIndex][currentSpriteIndex].sprite;
    }

    /// <summary>
    /// Reads currentAnim, which the two-axis speed and grid modes set to null.
    /// </summary>
    public Sprite getCurrentSprite()
    {
        return currentAnim[currentSpriteIndex].sprite;
    }

    public int getNumberOfPassedSprites()
    {

        // Counts the current frame as passed, so frame 0 gives 1.
        return currentSpriteIndex + 1;
    }
    public int CurrentSpriteIndex()
    {
        return currentSpriteIndex;
    }

    public enum AnimationType
    {
        looped,
        speedMapX,
        speedMapY,
        speedMapXY,
        rotationMap,
        nonlooped2D

    }

    public SpriteFrame[] GetCurrentAnimation()
    {
        return currentAnim;
    }

    /// <summary>
    /// Resets the counters, queue, callback and flags, and draws frame 0 at once instead of waiting
    /// for the next step.
    /// </summary>
    public void beginAnimation(SpriteFrame[] anim, float speed = 1f)
    {
        animType = AnimationType.looped;

        currentSpritePos = 0;
        currentSpriteIndex = 0;
        currentAnim = anim;
        nextAnim = null;
        this.animationSwappedCallBack = null;
        callBackOnLastFrame = false;
        spriteRen.flipX = false;

        SetFirstFrame(AnimationType.looped);
    }

    /// <summary>
    /// anim plays through once, then anim2 loops in its place, and the callback fires at that
    /// switch.
    /// </summary>
    public void beginAnimThenPlayAnim(SpriteFrame[] anim, SpriteFrame[] anim2, Action OnAnimationSwapped)
    {
        animType = AnimationType.looped;

        currentSpritePos = 0;
        currentSpriteIndex = 0;
        currentAnim = anim;
        nextAnim = anim2;
        spriteRen.flipX = false;
        this.animationSwappedCallBack = OnAnimationSwapped;
        SetFirstFrame(AnimationType.looped);
    }
    public void beginAnimThenPlayAnim(SpriteFrame[] anim, SpriteFrame[] anim2)
    {
        animType = AnimationType.looped;

        currentSpritePos = 0;
        currentSpriteIndex = 0;
        currentAnim = anim;
        nextAnim = anim2;
        spriteRen.flipX = false;
        this.animationSwappedCallBack = null;
        SetFirstFrame(AnimationType.looped);
    }
    public void beginAnimation(string anim, AnimationData data)
    {
        beginAnimation(data.GetAnimation(anim));
    }

    public void beginAnim(SpriteFrame[] anim, Action onAnimationSwapped = null)
    {
        beginAnimation(anim);
        // Set after beginAnimation, which clears the callback.
        this.animationSwappedCallBack = onAnimationSwapped;
    }

    public void beginAnimThenPlayAnim(string anim, string anim2, AnimationData data)
    {
        beginAnimThenPlayAnim(data.GetAnimation(anim), data.GetAnimation(anim2));
    }
    public void beginAnimThenDoAction(SpriteFrame[] anim, Action action, float speed = 1f)
    {
        beginAnimation(anim);
        // Set after beginAnimation, which clears both; the action runs once when anim finishes,
        // with its last frame still shown.
        callBackOnLastFrame = true;
        animationSwappedCallBack = action;
    }
    public void beginYSpeedBasedAnimation(VelocityFrame[] anim, SpriteFrame[] endOfAnimLoop, SpeedContainer body)
    {
        beginYSpeedBasedAnimation(anim, endOfAnimLoop, null, body);
    }
    public void beginYSpeedBasedAnimation(VelocityFrame[] anim, SpriteFrame[] endOfAnimLoop, Sprite anticipationFrame, SpeedContainer body)
    {

        currentVAnim = new VelocityFrame[][] { anim };
        currentSpritePos = 0;
        currentSpriteIndex = 0;
        currentAnim = endOfAnimLoop;
        animType = AnimationType.speedMapY;
        // Set before SetFirstFrame, which reads the body's speed.
        animatedBody = body;
        spriteRen.flipX = false;

        nextAnim = null;
        animationSwappedCallBack = null;
        if (anticipationFrame == null)
        {
            SetFirstFrame(AnimationType.speedMapY);
            return;
        }
        // With an anticipation frame, the first speed-based frame is picked on the next step
        // instead.
        spriteRen.sprite = anticipationFrame;
    }

    public void beginXYSpeedBasedAnimation(VelocityFrame[][] anim2D, Fix[] xSpeeds, Fix minXSpeed, int animationSwapTiming, Sprite anticipationFrame, SpeedContainer body, bool flipX)
    {

        currAnimIndex = 0;
        currentVAnim = anim2D;
        currentSpritePos = 0;
        currentSpriteIndex = 0;
        currentAnim = null;
        animType = AnimationType.speedMapXY;
        animatedBody = body;
        animationSwappedCallBack = null;
        this.animationSwapTiming = animationSwapTiming;

        // The anticipation sprite stays until the first step, which starts on row 0.
        spriteRen.sprite = anticipationFrame;
        spriteRen.flipX = flipX;

        this.minXSpeed = minXSpeed;
        XSpeeds = xSpeeds;
    }
    public void beginImmediateXYSpeedBasedAnimation(VelocityFrame[][] anim2D, Fix[] xSpeeds, Fix minXSpeed, int animationSwapTiming, SpeedContainer body, bool flipX)
    {

        currAnimIndex = 0;
        currentVAnim = anim2D;
        currentSpritePos = 0;
        currentSpriteIndex = 0;
        currentAnim = null;
        animType = AnimationType.speedMapXY;
        animatedBody = body;
        animationSwappedCallBack = null;
        this.animationSwapTiming = animationSwapTiming;
        this.minXSpeed = minXSpeed;
        XSpeeds = xSpeeds;
        this.spriteRen.flipX = flipX;

        // Draws the first frame now instead of showing an anticipation sprite.
        speedBasedXYAnimation();

    }
    public void beginAnimation2D(Animation2DFrame[] anim2D, int startX, int startY, bool goingRight, int targetYIndex)
    {
        animation2D = anim2D;
        anim2DGoingRight = goingRight;
        anim2DtargetAnim = targetYIndex;

        currentSpriteIndex = startX;
        // Set before SetFirstFrame, which draws the frame at this row and column.
        currAnimIndex = startY;

        currentAnim = null;
        animType = AnimationType.nonlooped2D;

        nextAnim = null;
        animationSwappedCallBack = null;
        callBackOnLastFrame = false;
        spriteRen.flipX = false;

        currentSpritePos = 0;
        currentSpritePosY = 0;
        SetFirstFrame(AnimationType.nonlooped2D);
    }

    public void beginAnimation2D(Animation2DFrame[] anim2D, int startX, int startY, bool goingRight, int targetYIndex, Sprite anticipationFrame)
    {
        beginAnimation2D(anim2D, startX, startY, goingRight, targetYIndex);

        // Replaces the grid frame just drawn; the grid takes over on the next step.
        spriteRen.sprite = anticipationFrame;
    }

    public void beginRotationAnimation(SpriteFrame[] anim, SpeedContainer body)
    {

        currentSpritePos = 0;
        currentSpriteIndex = 0;
        currentAnim = anim;
        nextAnim = null;
        animType = AnimationType.rotationMap;
        // Set before SetFirstFrame, which reads the body's rotation.
        animatedBody = body;
        spriteRen.flipX = false;
        animationSwappedCallBack = null;
        SetFirstFrame(AnimationType.rotationMap);
    }

    [HideInInspector]
    public string childAnimationSuffix;
    public void StartChildAnimations(string name)
    {
        childAnimationSuffix = name;
    }
}
