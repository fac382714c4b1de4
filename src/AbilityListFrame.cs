/*
 * Nudges an up arrow and a down arrow sideways on request, offsetting each from its Awake position
 * by an animation curve.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityListFrame : MonoBehaviour
{
    public Image ArrowUp;
    public Image ArrowDown;

    /// <summary>
    /// A very large start time means the curve is sampled far along until the first trigger resets
    /// it.
    /// </summary>
    double timeSinceAnimateUp = 1.7014117331926443E+38;
    double timeSinceAnimateDown = 1.7014117331926443E+38;
    public AnimationCurve animation;
    Vector2 originalPosUp;
    Vector2 originalPosDown;
    /// <summary>
    /// Resetting to zero restarts the curve, even mid-animation.
    /// </summary>
    public void AnimateUpArrow()
    {
        timeSinceAnimateUp = 0;
    }
    public void AnimateDownArrow()
    {
        timeSinceAnimateDown = 0;
    }

    void Awake()
    {
        originalPosUp = ArrowUp.rectTransform.anchoredPosition;
        originalPosDown = ArrowDown.rectTransform.anchoredPosition;
    }

    // Update is called once per frame
    void Update()
    {
        timeSinceAnimateUp += Time.deltaTime;
        timeSinceAnimateDown += Time.deltaTime;
        // The up arrow moves left and the down arrow moves right, by the curve's value.
        ArrowUp.rectTransform.anchoredPosition = originalPosUp + Vector2.left * animation.Evaluate((float)timeSinceAnimateUp);
        ArrowDown.rectTransform.anchoredPosition = originalPosDown + Vector2.right * animation.Evaluate((float)timeSinceAnimateDown);
    }
}
