/*
 * Slides an object from StartPosition to where it was placed, following Animation01 over time
 * since level load after a delay. Afterwards it swings between that spot and LoopPosition via
 * LoopAnimation01, or disables itself when that curve has no keys.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;


public class AnimateIn : MonoBehaviour
{
    public AnimationCurve Animation01;
    public Vector2 StartPosition;
    public float delay;

    public AnimationCurve LoopAnimation01;
    public Vector2 LoopPosition;

    Vector2 origPos;
    void Awake()
    {
        origPos = transform.position;
        transform.position = StartPosition;
    }

    // Update is called once per frame
    void Update()
    {
        float time = Mathf.Max(Time.timeSinceLevelLoad-delay, 0);

        // The last key's time marks the end of the intro, so Animation01 needs at least one key.
        // LerpUnclamped lets curve values outside 0..1 overshoot.
        if(time < Animation01.keys[Animation01.keys.Length-1].time)
        {
            float value = Animation01.Evaluate(time);

            transform.position = Vector2.LerpUnclamped(StartPosition, origPos, value);
        }else
        {
            if(LoopAnimation01.keys.Length > 0)
            {
                // Subtracting the intro length starts the loop curve at time zero.
                float value = LoopAnimation01.Evaluate(time - (Animation01.keys[Animation01.keys.Length-1].time));
                transform.position = Vector2.LerpUnclamped(origPos, LoopPosition, value);
            }else
            {
                this.enabled = false;
            }
        }
    }

	void OnDrawGizmos()
	{
		Gizmos.DrawLine(StartPosition, transform.position);
        if(LoopAnimation01.keys.Length > 0)
        {
			Gizmos.DrawLine(LoopPosition, transform.position);
        }
	}
}
