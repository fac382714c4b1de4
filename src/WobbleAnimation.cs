using BoplFixedMath;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WobbleAnimation : MonoBehaviour {
    public Image idleImage, wobbleImage;
    public Sprite[] idleAnimation;
    public Sprite[] wobbleAnimation;

    public float idle_timePerFrame = 0.16f;
    public float wobble_timePerFrame = 0.16f;
    public int tallSpriteIndex = 2;
    public float tallSpriteDuration = 0.3f;
    bool inIdle = true;
    float tallSpriteProgress = 0;
    float timeSinceAnimSwap = 0;

    private void Awake() {
        idleImage.enabled = true;
        wobbleImage.enabled = false;
    }

    public void PlayWobbleAnimation() {
        if (!inIdle) {
            // This is the animation progress based on framerate, i.e. if frame (3/10) 
            // is currently being shown, this will return something between 3 & 4.
            var progress = timeSinceAnimSwap / wobble_timePerFrame;
            // We only want to go back to the tall frame if the sequence hasn't shown
            // it already
            if (progress < tallSpriteIndex) {
                // Restarting a wobble before the tall frame was reached shows the tall sprite
                // again; once past it, the tall frame is not repeated.
                tallSpriteProgress = 0;
            }
        }
        timeSinceAnimSwap = 0;
        inIdle = false;
    }

    void Update() {
        // Determine which animation, image, and framerate is being used right now.
        Sprite[] animation = inIdle ? idleAnimation : wobbleAnimation;
        Image currentImage = inIdle ? idleImage : wobbleImage;
        float animSpeed = inIdle ? idle_timePerFrame : wobble_timePerFrame;

        // Determine which frame the current animation is currently at,
        // and tick up the counter keeping track of the time since swapping
        // to this animation. Defer ticking up the counter until we know which frame
        // to show, so that if we are displaying the tall sprite the animation looks
        // smoother.
        var currentFrameFloat = timeSinceAnimSwap / animSpeed;
        // Past the end of the wobble it falls back to idle, carrying the leftover time over.
        // Example: 11.5 frames over 10 frames of wobble continues idle at 1.5 frames.
        if (currentFrameFloat > animation.Length) {
            inIdle = true;
            var newAnimationFrameFloat = currentFrameFloat % animation.Length;
            timeSinceAnimSwap = newAnimationFrameFloat * animSpeed;
        }
        // Re-read after a possible switch to idle so the frame index fits the array now in use.
        animation = inIdle ? idleAnimation : wobbleAnimation;
        currentImage = inIdle ? idleImage : wobbleImage;
        currentFrameFloat = timeSinceAnimSwap / animSpeed;
        var currentFrame = (int) currentFrameFloat;

        // If the wobble animation was played recently, display the tall sprite
        // for a little while. (If we're in the middle of the tall frame until now,
        // tick up that counter; otherwise display per the animation normally.)
        if (tallSpriteProgress < tallSpriteDuration) {
            // The tall frame index must be valid in both the idle and wobble arrays.
            currentImage.sprite = animation[tallSpriteIndex];
        } else {
            currentImage.sprite = animation[currentFrame];
        }

        currentImage.enabled = true;
        if (inIdle) {
            wobbleImage.enabled = false;
        } else {
            idleImage.enabled = false;
        }
        
        // The counters advance only after drawing, so this frame still shows the state computed
        // above.
        timeSinceAnimSwap += Time.deltaTime;
        tallSpriteProgress += Time.deltaTime;
    }
}
