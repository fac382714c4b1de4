/*
 * Keeps an object active only while a holder calls HoldThisFrame every simulation step. A step
 * without a call deactivates it, and a missing holder destroys it. Nothing happens before the
 * first call.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

[RequireComponent(typeof(FixTransform))]
public class DisableIfNotHeld_deter : MonoUpdatable
{
	private void Awake()
	{
		Updater.RegisterUpdatable(this);
	}

	public override void Init()
	{
	}

	public void HoldThisFrame(MonoUpdatable holder)
	{
		// This call also reactivates the object if an earlier step turned it off.
		this.holder = holder;
		this.isHeld = true;
		this.isInited = true;
		if (!base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(true);
		}
	}

	public override void UpdateSim(BoplFixedMath.Fix SimDeltaTime)
	{
		if (!this.isInited)
		{
			return;
		}
		if (this.holder == null)
		{
			Updater.DestroyFix(base.gameObject);
		}
		if (!this.isHeld)
		{
			base.gameObject.SetActive(false);
		}
		// The flag is cleared so the next step needs a new call.
		this.isHeld = false;
	}

	private bool isHeld;

	private MonoUpdatable holder;

	private bool isInited;
}
