using UnityEngine;

/// <summary>
/// A short one-shot animation of a UI element over its rest pose, started again by each Animate:
/// scale, rotation (degrees) and an offset along offsetDirection, each from its own curve. A
/// curve left empty leaves that part of the transform alone.
/// </summary>
public class AnimateTransformUI : MonoBehaviour
{
	public AnimationCurve scale;
	public AnimationCurve rotation;
	public AnimationCurve offset;
	public Vector2 offsetDirection = Vector2.right;

	private Vector3 restScale;
	private Quaternion restRotation;
	private Vector3 restPosition;
	private float time;
	private bool isAnimating;

	private void Awake()
	{
		restScale = transform.localScale;
		restRotation = transform.localRotation;
		restPosition = transform.localPosition;
	}

	public void Animate()
	{
		time = 0f;
		isAnimating = true;
		Apply();
	}

	public void SetToFinalState()
	{
		time = Duration();
		isAnimating = false;
		Apply();
	}

	private void Update()
	{
		if (!isAnimating)
		{
			return;
		}
		time += Time.deltaTime;
		if (time >= Duration())
		{
			SetToFinalState();
			return;
		}
		Apply();
	}

	private void Apply()
	{
		if (IsSet(scale))
		{
			transform.localScale = restScale * scale.Evaluate(time);
		}
		if (IsSet(rotation))
		{
			transform.localRotation = restRotation * Quaternion.Euler(0f, 0f, rotation.Evaluate(time));
		}
		if (IsSet(offset))
		{
			transform.localPosition = restPosition + (Vector3)(offsetDirection * offset.Evaluate(time));
		}
	}

	private float Duration()
	{
		return Mathf.Max(EndTime(scale), Mathf.Max(EndTime(rotation), EndTime(offset)));
	}

	private static float EndTime(AnimationCurve curve)
	{
		return IsSet(curve) ? curve.keys[curve.length - 1].time : 0f;
	}

	private static bool IsSet(AnimationCurve curve)
	{
		return curve != null && curve.length > 0;
	}
}
