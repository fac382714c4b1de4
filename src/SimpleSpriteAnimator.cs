/*
 * Picks a sprite from a looping list of frames, each lasting frameDuration ticks. With autoPlay,
 * elapsed real time is turned into ticks of GameTime.FixedTimeStep; otherwise currentFrame is
 * driven from outside. Every Update maps the tick count onto the sequence.
 */
using BoplFixedMath;
using UnityEngine;

public class SimpleSpriteAnimator : MonoBehaviour
{
    [System.NonSerialized]
    public int currentFrame;
    
    [System.NonSerialized]
    public SpriteRenderer spriteRen;
    
    public AnimationData animData;
    
    public string animationToPlay;
    
    private SpriteFrame[] currentAnimation;

    public bool autoPlay;
    
    private void Awake()
    {
        this.spriteRen = base.GetComponent<SpriteRenderer>();
        this.currentAnimation = this.animData.GetAnimation(this.animationToPlay);
    }

    public void SetAnimation(SpriteFrame[] newAnim) {
        currentAnimation = newAnim;
    }   

    float timePassed;

    void Update() {
        if (autoPlay) {
            timePassed += Time.deltaTime;
            float timeStep = (float)GameTime.FixedTimeStep;
            // A slow frame can add several ticks at once; the leftover time carries into the next
            // frame.
            while (timePassed > timeStep) {
                currentFrame++;
                timePassed -= timeStep;
            }
        }

        int sum = 0;
        for (int i = 0; i < currentAnimation.Length; i++) {
            sum += currentAnimation[i].frameDuration;
        }
        // Example: durations 2, 3, 1 give sum 6; tick 16 gives 16 % 6 = 4, the running total first
        // exceeds 4 at index 1 (2+3 = 5), so frame 1 is shown.
        int currentFrameMod = currentFrame % sum;
        int accumulator = 0;
        for (int i = 0; i < currentAnimation.Length; i++) {
            accumulator += currentAnimation[i].frameDuration;
            if (accumulator > currentFrameMod) {
                // accumulator is reused to hold the chosen index.
                accumulator = i;
                break;
            }
        }
        spriteRen.sprite = currentAnimation[accumulator].sprite;
    }
}
