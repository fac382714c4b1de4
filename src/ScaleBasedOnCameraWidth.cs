using UnityEngine;

/// <summary>
/// Widens the object in x with the camera aspect ratio, leaving y and z untouched.
/// </summary>
public class ScaleBasedOnCameraWidth : MonoBehaviour
{
	public float min = 1.3f;

	public float max = 2f;

	public float scaleSpeed = 0.7f;

	public float baseSize = 1.3f;

	private Camera main;

	private void Start()
	{
		main = Camera.main;
	}

	private void Update()
	{
		if (main != null)
		{
			float aspect = main.aspect;
			// Lerp clamps its factor, so at aspect 16:9 with speed 0.7 the factor exceeds 1 and
			// extraSize is max.
			float extraSize = Mathf.Lerp(min, max, aspect * scaleSpeed);
			base.transform.localScale = new Vector3(baseSize + extraSize, base.transform.localScale.y, base.transform.localScale.z);
		}
	}
}
