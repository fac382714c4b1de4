/*
 * Unparents all its children when destroyed so they survive it, except while the application
 * quits.
 */
using UnityEngine;

public class Attachable : MonoBehaviour
{
	bool closingApplication;
	void OnDestroy()
	{
		if(!closingApplication)
		{
			transform.DetachChildren();
		}
	}
	void OnApplicationQuit()
	{
		closingApplication = true;
	}
}
