/*
 * Plays a slime's death in three animation stages and splatters goo onto nearby surfaces. Init
 * starts the death sound, hit-stop and a shake, then chains anticipation, start and end animations
 * through callbacks, and the object destroys itself after the last one. On explosion it casts
 * evenly spaced rays out to gibbMaxDistance and spawns a splash at each surface hit. Both the
 * splash and its sound scale with the effect's size.
 */
using System;
using UnityEngine;
using BoplFixedMath;

public class DeathEffect2 : MonoUpdatable
{
	private SpriteRenderer spriteRen;
	private FixTransform fixTrans;
	private SpriteAnimator spriteAnim;

	public int hitStopFrames = 5;
	public Fix gibbMaxDistance;
	public GameObject groundSplashEffect;
	public int numberGibbs;
	public AnimationData animData;
	private bool vibrate;
	private Vector3 prevDisp;
	public float shakeStr;

	public void SpawnRandomSplash(Vector3 pos, Material mat)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(groundSplashEffect, pos, Quaternion.Euler(0f, 0f, 360f * UnityEngine.Random.value));
		// Each splash axis is scaled randomly between 0.5 and 1, times the effect's own x scale.
		gameObject.transform.localScale = new Vector3(UnityEngine.Random.value / 2f + 0.5f, UnityEngine.Random.value / 2f + 0.5f, 1f) * base.transform.localScale.x;
		gameObject.GetComponent<SpriteRenderer>().material = mat;
		AudioManager.Get().PlayRandomWithPrefix("slimeSplash", gameObject.transform.localScale.x * 0.2f);
	}

	private void SelfDestruct()
	{
		Updater.DestroyFix(base.gameObject);
	}

	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		spriteRen = GetComponent<SpriteRenderer>();
		fixTrans = GetComponent<FixTransform>();
		spriteAnim = GetComponent<SpriteAnimator>();
	}

	public override void Init()
	{
		AudioManager.Get().Play("slimeDeath");
		// Shaking runs only during the anticipation animation; startExplode turns it off.
		spriteAnim.beginAnimThenDoAction(animData.GetAnimation("anticipation"), startExplode);
		vibrate = true;
		Updater.HitStop(hitStopFrames);
	}

	private void startExplode()
	{
		spriteAnim.beginAnimThenDoAction(animData.GetAnimation("start"), OnExplode);
		vibrate = false;
	}

	private void LateUpdate()
	{
		if (Updater.InHitstop() || (vibrate && !GameTime.IsTimeStopped()))
		{
			// The previous random offset is removed before a new one is applied, so the shake
			// never drifts the sprite away from its real position.
			base.transform.position -= prevDisp;
			prevDisp = UnityEngine.Random.insideUnitCircle * shakeStr;
			base.transform.position += prevDisp;
        }
	}

	public void OnExplode()
	{
		for (int i = 0; i < numberGibbs; i++)
		{
			// The rays are evenly spaced around a full circle; for example, with 4 gibbs they
			// point at 0, π/2, π and 3π/2.
			Fix a_radians = (Fix)i * Fix.One / (Fix)numberGibbs * Fix.PiTimes2;
			Vec2 a_direction = new Vec2(Fix.Cos(a_radians), Fix.Sin(a_radians));
			RaycastInformation raycastInformation = DetPhysics.Get().RaycastToClosestRoundedRect(fixTrans.position, a_direction, gibbMaxDistance);
			if (raycastInformation)
			{
				SpawnRandomSplash(raycastInformation.nearPos, spriteRen.material);
			}
		}
		spriteAnim.beginAnimThenDoAction(animData.GetAnimation("end"), SelfDestruct);
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
	}
}
