/*
 * Widens the background by scaleX when the main camera's aspect exceeds 1.8, and resets it to unit
 * scale otherwise; it runs in both Awake and Start.
 */
using UnityEngine;

public class ScaleBGBasedOnScreenRes : MonoBehaviour
{
	private float maxAspRatio = 1.8f;

	public float scaleX = 1.2f;

	private Camera main;

	private void Awake()
	{
		main = Camera.main;
		UpdateResolution();
	}

	private void Start()
	{
		UpdateResolution();
	}

	public void UpdateResolution()
	{
		if (main != null)
		{
			if (main.aspect > maxAspRatio)
			{
				base.transform.localScale = new Vector3(scaleX, 1f, 1f);
			}
			else
			{
				base.transform.localScale = Vector3.one;
			}
		}
	}
}
