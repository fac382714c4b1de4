/*
 * Rotates this object to match the screen diagonal. At 1920x1080 that is atan2(1080, 1920), about
 * 29.4 degrees.
 */
using UnityEngine;

public class Diagonal : MonoBehaviour
{
	private float AspRatio;

	private void Awake()
	{
		AspRatio = Screen.width / Screen.height;
		base.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(Screen.height, Screen.width) * 180f / (float)System.Math.PI);
	}

	private void Start()
	{
	}

	private void Update()
	{
	}
}
