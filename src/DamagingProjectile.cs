/*
 * Declares a behaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class DamagingProjectile : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
