/*
 * Slides a set of UI elements along one axis, y or x when horizontalInstead is set, between
 * startHeight, their rest positions and endHeight. AnimateIn and AnimateOut play forward after
 * delay, while AnimateIn_reverse and AnimateOut_reverse play the same moves backwards with no
 * delay; each first snaps the elements to its move's starting point. Update advances or rewinds
 * the matching timer and places every element by lerping with animate01's value. Element 0's
 * position, together with the timer, decides whether a move is still running.
 */
using UnityEngine;

public class AnimateInOutUI : MonoBehaviour
{
    public RectTransform[] animatedTransforms; 
    public float startHeight = 1000;
    public float endHeight = -1000;
    public bool horizontalInstead = false;
    public AnimationCurve animate01 = AnimationCurve.Linear(0, 0, 1, 1);
    public float delay = 0;
    /// <summary>
    /// Rest coordinate of each element on the animated axis, recorded in Awake before the elements
    /// move to startHeight.
    /// </summary>
    float[] originalHeights;
    public bool autoCallAnimateInOnStart = false;

    bool reverse;
    float timeSinceAnimateIn;
    float timeSinceAnimateOut;


    void Awake()
    {
        this.originalHeights = new float[this.animatedTransforms.Length];
        for (int i = 0; i < this.animatedTransforms.Length; i++)
        {
            originalHeights[i] = this.horizontalInstead ? this.animatedTransforms[i].anchoredPosition.x : this.animatedTransforms[i].anchoredPosition.y;

            if (horizontalInstead)
            {
                this.animatedTransforms[i].anchoredPosition = new Vector2(this.startHeight, this.animatedTransforms[i].anchoredPosition.y);
            }
            else
            {
                this.animatedTransforms[i].anchoredPosition = new Vector2(this.animatedTransforms[i].anchoredPosition.x, this.startHeight);
            }
        }

        // With startHeight above the rest positions, neither condition of the reverse-in branch
        // selected here holds, so the elements stay parked at startHeight until a method is
        // called.
        reverse = true;
        animatingIn = true;
        this.timeSinceAnimateOut = -delay; //Force an animate out
    }

    private void Start(){
        if (this.autoCallAnimateInOnStart)
            this.AnimateIn();
    }
    public void AnimateIn(){
        this.reverse = false;
        this.animatingIn = true;
        // The timer starts at -delay, so the move finishes delay seconds later than the curve's
        // Tools.Duration.
        this.timeSinceAnimateIn = -delay; //takes the delay time to start

        for (int i = 0; i < this.animatedTransforms.Length; i++)
        {
            if (horizontalInstead)
            {
                this.animatedTransforms[i].anchoredPosition = new Vector2(this.startHeight, this.animatedTransforms[i].anchoredPosition.y);
            }
            else
            {
                this.animatedTransforms[i].anchoredPosition = new Vector2(this.animatedTransforms[i].anchoredPosition.x, this.startHeight);
            }
        }
    }
    public void AnimateOut()
    {
        this.animatingIn = false;
        this.reverse = false;
        this.timeSinceAnimateOut = -delay;

        for (int i = 0; i < this.animatedTransforms.Length; i++)
        {
            if (horizontalInstead)
            {
                this.animatedTransforms[i].anchoredPosition = new Vector2(this.originalHeights[i], this.animatedTransforms[i].anchoredPosition.y);
            }
            else
            {
                this.animatedTransforms[i].anchoredPosition = new Vector2(this.animatedTransforms[i].anchoredPosition.x, this.originalHeights[i]);
            }
        }
    }

    public void AnimateIn_reverse()
    {
        // Rewinding the in-move carries the elements from rest back to startHeight.
        this.reverse = true;
        this.animatingIn = true;
        // Reverse plays start at the curve's length and count down toward 0.
        this.timeSinceAnimateIn = Tools.Duration(animate01);

        for (int i = 0; i < this.animatedTransforms.Length; i++)
        {
            if (horizontalInstead)
            {
                this.animatedTransforms[i].anchoredPosition = new Vector2(this.originalHeights[i], this.animatedTransforms[i].anchoredPosition.y);
            }
            else
            {
                this.animatedTransforms[i].anchoredPosition = new Vector2(this.animatedTransforms[i].anchoredPosition.x, this.originalHeights[i]);
            }
        }
    }
    public void AnimateOut_reverse()
    {
        this.reverse = true;
        this.animatingIn = false;
        // Rewinding the out-move carries the elements from endHeight back to their rest positions.
        this.timeSinceAnimateOut = Tools.Duration(animate01);

        for (int i = 0; i < this.animatedTransforms.Length; i++)
        {
            if (horizontalInstead)
            {
                this.animatedTransforms[i].anchoredPosition = new Vector2(endHeight, this.animatedTransforms[i].anchoredPosition.y);
            }
            else
            {
                this.animatedTransforms[i].anchoredPosition = new Vector2(this.animatedTransforms[i].anchoredPosition.x, endHeight);
            }
        }
    }

    /// <summary>
    /// Writes newHeight to the animated axis only and leaves the other coordinate.
    /// </summary>
    void UpdatePos(RectTransform rt, float newHeight){
        if (horizontalInstead)
        {
            rt.anchoredPosition = new Vector2(newHeight, rt.anchoredPosition.y);
        }
        else
        {
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, newHeight);
        }
    }

    /// <summary>
    /// True for moves between startHeight and rest, false for moves between rest and endHeight.
    /// </summary>
    bool animatingIn = true;
    void Update()
    {        
        // Element 0 stands for the whole group, so animatedTransforms must be non-empty.
        float height = this.horizontalInstead ? this.animatedTransforms[0].anchoredPosition.x : this.animatedTransforms[0].anchoredPosition.y;
        

        if (reverse == false) 
        {
            if (this.animatingIn){
                //If not done
                if (height > this.originalHeights[0] || this.timeSinceAnimateIn < Tools.Duration(this.animate01))
                {
                    // The move runs while element 0 is above its rest spot or the timer is under
                    // the curve's length; stopping needs both to fail, which assumes startHeight
                    // lies above the rest positions.
                    this.timeSinceAnimateIn += Time.deltaTime;

                    float t = this.animate01.Evaluate(this.timeSinceAnimateIn);
                    for (int i = 0; i < this.animatedTransforms.Length; i++)
                    {
                        // LerpUnclamped lets curve values outside 0 to 1 overshoot; a t of 0.5
                        // with startHeight 1000 and a rest of 0 gives 500.
                        float newHeight = Mathf.LerpUnclamped(this.startHeight, this.originalHeights[i], t);
                        this.UpdatePos(this.animatedTransforms[i], newHeight);
                    }
                }
            }else{
                //If not done
                if (height > this.endHeight || this.timeSinceAnimateOut < Tools.Duration(this.animate01))
                {
                    // Same test against endHeight, which assumes endHeight lies below the rest
                    // positions.
                    this.timeSinceAnimateOut += Time.deltaTime;

                    float t = this.animate01.Evaluate(this.timeSinceAnimateOut);
                    for (int i = 0; i < this.animatedTransforms.Length; i++)
                    {
                        float newHeight = Mathf.LerpUnclamped(this.originalHeights[i], this.endHeight,  t);
                        this.UpdatePos(this.animatedTransforms[i], newHeight);
                    }
                }
            }
        }
        else{
            if (this.animatingIn){ //Animating from higher to lower heights
                //If not done
                if (height <= this.originalHeights[0] || this.timeSinceAnimateIn > 0)
                {
                    // Counts down from the curve's length while element 0 is at or below rest or
                    // the timer is still positive.
                    this.timeSinceAnimateIn -= Time.deltaTime;

                    float t = this.animate01.Evaluate(this.timeSinceAnimateIn);
                    for (int i = 0; i < this.animatedTransforms.Length; i++)
                    {
                        float newHeight = Mathf.LerpUnclamped(this.startHeight, this.originalHeights[i], t);
                        this.UpdatePos(this.animatedTransforms[i], newHeight);
                    }
                }
            }
            else{
                //If not done
                if (height <= this.endHeight || this.timeSinceAnimateOut > 0)
                {
                    // Counts down the out-move and raises the elements from endHeight back to
                    // rest.
                    this.timeSinceAnimateOut -= Time.deltaTime;

                    float t = this.animate01.Evaluate(this.timeSinceAnimateOut);
                    for (int i = 0; i < this.animatedTransforms.Length; i++)
                    {
                        float newHeight = Mathf.LerpUnclamped(this.originalHeights[i], this.endHeight,  t);
                        this.UpdatePos(this.animatedTransforms[i], newHeight);
                    }
                }
            }
        }
    }
}
