/*
 * Sets the physics collider's scale to scaleUp once in Init, also storing it as the platform's
 * base scale when there is one. The component then removes itself.
 */
using UnityEngine;
using BoplFixedMath;

public class GrowOnStart : MonoUpdatable
{
	private IPhysicsCollider physCollider;

	public Fix scaleUp = Fix.One;

	private void Awake()
	{
		physCollider = GetComponent<IPhysicsCollider>();
		Updater.RegisterUpdatable(this);
	}

	public override void Init()
	{
		physCollider.Scale = scaleUp;
		StickyRoundedRectangle roundedRect = GetComponent<StickyRoundedRectangle>();
		if (roundedRect != null)
		{
			roundedRect.baseScaleForPlatform = scaleUp;
		}
		// Removed right after the one-time setup, so UpdateSim never runs any work.
		Updater.DestroyFix(this);
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
	}

	private void OnDrawGizmosSelected()
	{
	}
}
