/*
 * Drives an animated menu background shader. Each frame it passes the shader a running menu-time
 * total and this object's horizontal scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class CircleBG : MonoBehaviour
{
	public static float TimeSpentInMenus;

	private Image circles;

	private Camera main;

	private Material matCopy;

	private void Awake()
	{
		circles = GetComponent<Image>();
		main = Camera.main;
		// Gives this Image its own material copy, so the SetFloat calls do not change the shared
		// asset.
		Material material = new Material(circles.material);
		circles.material = material;
	}

	private void Update()
	{
		TimeSpentInMenus += Time.deltaTime;
		circles.material.SetFloat("_TimeInMenus", TimeSpentInMenus);
		circles.material.SetFloat("_xScale", base.transform.localScale.x);
		float aspect = main.aspect;
	}
}
