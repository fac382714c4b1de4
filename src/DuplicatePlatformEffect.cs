/*
 * Runs a timed effect that copies a platform to a target position and places the copy when the
 * time is up. Initialize takes the source platform and a direction, and after that UpdateSim runs
 * the effect once per simulation step. Each step shrinks the source platform's scale toward one,
 * reworks the overlay through ScaleEffect, fades the flash and overlay along time curves, and
 * pushes away bodies that overlap the target area. In the last 0.35 of the duration it plays a
 * sound and spawns a particle burst at the target. Once time passes the duration it duplicates the
 * platform, rebuilds the copy's shape and destroys itself and the overlay. If the source is
 * destroyed first, the alpha fades linearly to zero by the duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BoplFixedMath;

public class DuplicatePlatformEffect : MonoUpdatable
{
	private SpriteRenderer flashSpriteRen;

	public SpriteRenderer platformShaderEffectPrefab;

	private SpriteRenderer platformShaderEffect;

	public SpriteRenderer resizablePlatformShaderEffectPrefab;

	public ParticleSystem platformSpawnInEffectPrefab;

	private bool hasSpawnedPlatformEffect;

	public float platformSpawnFlashScale;

	private FixTransform fixTrans;

	private StickyRoundedRectangle srr;

	/// <summary>
	/// One after Initialize, then the scale most recently passed to ScaleEffect. At the end the
	/// copy's base size is divided by it and its Scale is set to it.
	/// </summary>
	private Fix srrScaleOnInitialize;

	private Fix duration;

	private Fix srrRotationOnInitialize;

	/// <summary>
	/// Starts at the source shape's Scale and can only move down toward one, never up.
	/// </summary>
	private Fix effectScale;

	private bool hasBeenInitialized;

	private Vec2 newPlatformPos;

	public AnimationCurve flashAlphaAnim;

	private bool resizable;

	private bool isBoulder;

	private int hierarchyNumberOfGunTransform;

	public float flashScale = 0.1f;

	/// <summary>
	/// Switches to false once, on the first step that finds the source missing or destroyed, so
	/// srrDestroyedTimestamp records that moment only.
	/// </summary>
	private bool srrStillAlive = true;

	private Vec2 cloneDir;

	private Vec2 origUp;

	private Vec2 origRight;

	private Vec2 origStartPos;

	private Quaternion origRotation;

	public Fix scaleLossSpeed = (Fix)0.2;

	/// <summary>
	/// Static, so every instance shares it; the rounded-rect cast fills it and returns how many
	/// entries it wrote.
	/// </summary>
	private static PhysicsParent[] hitBuffer = new PhysicsParent[10];

	public Fix platformOverlapForce;

	/// <summary>
	/// The jitter offset added last step. It is subtracted before the new one is added, so the
	/// shake never drifts the overlay away.
	/// </summary>
	private Vector3 effectShake;

	private Fix srrDestroyedTimestamp;

	private ParticleSystem spawnInEffect;

	public AnimationCurve alphaAnim;

	public AnimationCurve progressAnim01;

	private Vector3 effectOrigScale;

	private Vector3 effectOrigPos;

	/// <summary>
	/// Sum of the simulation deltas since Initialize. It does not advance while game time is
	/// stopped.
	/// </summary>
	private Fix time;

	private Vec2 originalExtents;

	private Fix originalRadius;

	public override void Init()
	{
	}

	private void Awake()
	{
		// Registering with Updater is what makes UpdateSim run on the simulation tick instead of
		// Unity's frame update.
		Updater.RegisterUpdatable(this);
		fixTrans = GetComponent<FixTransform>();
		flashSpriteRen = GetComponent<SpriteRenderer>();
	}

	/// <summary>
	/// Sets the physics shape to newScale for a moment, reads sizes and the spawn position at that
	/// scale, then puts the saved scale back at the end. Only UpdateSim changes the platform's real
	/// scale.
	/// </summary>
	private void ScaleEffect(Fix newScale)
	{
		Fix scale = srr.rr.Scale;
		DPhysicsRoundedRect dP = srr.DPhysicsShape();
		dP.Scale = newScale;
		srrScaleOnInitialize = newScale;
		platformShaderEffect.transform.localScale = srr.transform.localScale;
		effectOrigScale = srr.transform.localScale;
		originalExtents = srr.rr.CalcExtents();
		originalRadius = srr.rr.radius;
		// The spawn position depends on the platform's size, so it is worked out again at the
		// temporary scale.
		newPlatformPos = ShootDuplicator.PlatformSpawnPos(cloneDir, origRight, origUp, origStartPos, srr);
		fixTrans.position = origStartPos;
		platformShaderEffect.transform.position = (Vector3)origStartPos;
		// Offset from the effect to the target in sprite pixels. For example, 2 units at 100
		// pixels per unit gives 200 pixels.
		Vector2 uv = (Vector2)(newPlatformPos - fixTrans.position) * platformShaderEffect.sprite.pixelsPerUnit;
		Tools.Debug_DrawPos_fu((Vec2)uv, Color.yellow);
		// Rotates into the sprite's local frame using the rotation stored at Initialize, so the
		// direction follows the platform's own axes.
		uv = (Vector2)(Quaternion.Inverse(origRotation) * uv);
		// Converts pixels to UV units. Continuing the example, 200 pixels on a 400-wide texture
		// gives 0.5.
		uv.x /= platformShaderEffect.sprite.texture.width;
		uv.y /= platformShaderEffect.sprite.texture.height;
		Vector2 direction = uv.normalized;
		// The shape's Scale here still equals newScale, so the offset is measured against the
		// scaled sprite. At scale 1 the example gives 0.5, and at scale 2 it gives 0.25.
		float uvOffset = uv.magnitude / (float)srr.DPhysicsShape().Scale;
		platformShaderEffect.transform.localScale = srr.transform.localScale;
		effectOrigScale = srr.transform.localScale;
		DPhysicsRoundedRect dPhysicsShape = srr.DPhysicsShape();
		// Flash size is half the width (extents plus bevel radius) times flashScale. Extents 3,
		// radius 0.5 and flashScale 0.1 give 0.35.
		float flashScaleX = (float)(dPhysicsShape.CalcExtents().x + dPhysicsShape.radius) * flashScale;
		float flashScaleY = (float)(dPhysicsShape.CalcExtents().y + dPhysicsShape.radius) * flashScale;
		base.transform.localScale = new Vector3(flashScaleX, flashScaleY, 1f);
		if (resizable)
		{
			platformShaderEffect.transform.localScale = srr.transform.localScale;
			platformShaderEffect.material.SetFloat("_Scale", srr.transform.localScale.x);
			platformShaderEffect.material.SetFloat("_BevelRadius", (float)srr.rr.radius * 2f);
			platformShaderEffect.material.SetFloat("_RHeight", (float)originalExtents.y * 2f);
			platformShaderEffect.material.SetFloat("_RWidth", (float)originalExtents.x * 2f);
			platformShaderEffect.color = srr.GetSpriteRenderer().color;
			effectOrigScale = srr.transform.localScale;
			DPhysicsRoundedRect dPhysicsShape2 = srr.DPhysicsShape();
			float resizableFlashScaleX = (float)(dPhysicsShape2.CalcExtents().x + dPhysicsShape2.radius) * flashScale;
			float resizableFlashScaleY = (float)(dPhysicsShape2.CalcExtents().y + dPhysicsShape2.radius) * flashScale;
			base.transform.localScale = new Vector3(resizableFlashScaleX, resizableFlashScaleY, 1f);
			fixTrans.rotation = dPhysicsShape2.rotation;
		}
		platformShaderEffect.material.SetVector("_Direction", new Vector4(direction.x, direction.y, 0f, 0f));
		platformShaderEffect.material.SetFloat("_UVOffset", uvOffset);
		dP.Scale = scale;
	}

	/// <summary>
	/// Stores the source platform's axes, position and rotation. All later spawn positions are
	/// computed from these values, not from the platform's live transform.
	/// </summary>
	public void Initialize(StickyRoundedRectangle srr, Vec2 cloneDir, Fix duration, int hierarchyNumberOfGunTransform)
	{
		resizable = srr.CompareTag("ResizablePlatform");
		isBoulder = srr.CompareTag("boulder");
		this.cloneDir = cloneDir;
		origUp = srr.rr.up;
		origRight = srr.rr.right;
		origStartPos = srr.rr.position;
		origRotation = srr.transform.rotation;
		Vec2 newPlatformPos = ShootDuplicator.PlatformSpawnPos(cloneDir, origRight, origUp, origStartPos, srr);
		hasSpawnedPlatformEffect = false;
		srrStillAlive = true;
		this.srr = srr;
		// Links the platform back to this effect.
		srr.currentDuplicatePlatformEffect = this;
		this.hierarchyNumberOfGunTransform = hierarchyNumberOfGunTransform;
		DPhysicsRoundedRect dPhysicsShape = srr.DPhysicsShape();
		fixTrans.position = dPhysicsShape.position;
		srrScaleOnInitialize = Fix.One;
		srrRotationOnInitialize = dPhysicsShape.rotation;
		effectScale = dPhysicsShape.Scale;
		this.duration = duration;
		// Until this is set, UpdateSim returns at once.
		hasBeenInitialized = true;
		this.newPlatformPos = newPlatformPos;
		originalExtents = srr.rr.CalcExtents();
		originalRadius = srr.rr.radius;
		if (resizable)
		{
			// The resizable overlay draws the shape from material parameters. Extents and radius
			// are half sizes, so each is doubled to give full size.
			platformShaderEffect = UnityEngine.Object.Instantiate(resizablePlatformShaderEffectPrefab, (Vector3)fixTrans.position, srr.transform.rotation);
			platformShaderEffect.transform.localScale = srr.transform.localScale;
			platformShaderEffect.material.SetFloat("_Scale", srr.transform.localScale.x);
			platformShaderEffect.material.SetFloat("_BevelRadius", (float)srr.rr.radius * 2f);
			platformShaderEffect.material.SetFloat("_RHeight", (float)originalExtents.y * 2f);
			platformShaderEffect.material.SetFloat("_RWidth", (float)originalExtents.x * 2f);
			platformShaderEffect.color = srr.GetSpriteRenderer().color;
			effectOrigScale = srr.transform.localScale;
			DPhysicsRoundedRect dPhysicsShape2 = srr.DPhysicsShape();
			float flashScaleX = (float)(dPhysicsShape2.CalcExtents().x + dPhysicsShape2.radius) * flashScale;
			float flashScaleY = (float)(dPhysicsShape2.CalcExtents().y + dPhysicsShape2.radius) * flashScale;
			base.transform.localScale = new Vector3(flashScaleX, flashScaleY, 1f);
			fixTrans.rotation = dPhysicsShape2.rotation;
		}
		else
		{
			platformShaderEffect = UnityEngine.Object.Instantiate(platformShaderEffectPrefab, (Vector3)fixTrans.position, srr.transform.rotation);
			// Copies the platform's sprite so the shader draws that platform's shape.
			platformShaderEffect.sprite = srr.GetSpriteRenderer().sprite;
			Vector2 uv = (Vector2)(newPlatformPos - fixTrans.position) * platformShaderEffect.sprite.pixelsPerUnit;
			// Uses the platform's live rotation here, while ScaleEffect uses the rotation stored
			// earlier.
			uv = Quaternion.Inverse(srr.transform.rotation) * uv;
			uv.x /= platformShaderEffect.sprite.texture.width;
			uv.y /= platformShaderEffect.sprite.texture.height;
			Vector2 direction = uv.normalized;
			float uvOffset = uv.magnitude / (float)srr.DPhysicsShape().Scale;
			platformShaderEffect.transform.localScale = srr.transform.localScale;
			effectOrigScale = srr.transform.localScale;
			DPhysicsRoundedRect dPhysicsShape3 = srr.DPhysicsShape();
			float flashScaleX = (float)(dPhysicsShape3.CalcExtents().x + dPhysicsShape3.radius) * flashScale;
			float flashScaleY = (float)(dPhysicsShape3.CalcExtents().y + dPhysicsShape3.radius) * flashScale;
			base.transform.localScale = new Vector3(flashScaleX, flashScaleY, 1f);
			fixTrans.rotation = dPhysicsShape3.rotation;
			Tools.Debug_DrawPos((Vec2)direction, Color.blue, 10f);
			platformShaderEffect.material.SetVector("_Direction", new Vector4(direction.x, direction.y, 0f, 0f));
			platformShaderEffect.material.SetFloat("_UVOffset", uvOffset);
		}
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
		// Returning here also stops time, so curves, fades and the end moment all pause together.
		if (GameTime.IsTimeStopped() || !hasBeenInitialized)
		{
			return;
		}
		if (platformShaderEffect != null && !platformShaderEffect.enabled)
		{
			platformShaderEffect.enabled = true;
		}
		// Checks for null first so the IsDestroyed check is never reached on a missing reference.
		if (srr == null || srr.IsDestroyed)
		{
			if (srrStillAlive)
			{
				srrStillAlive = false;
				srrDestroyedTimestamp = time;
			}
		}
		else
		{
			// Pulls the value a scaleLossSpeed fraction of the way toward one. Min keeps it from
			// rising when it is already below one. For example, 2 with a speed of 0.2 becomes 1.8,
			// then 1.64.
			effectScale = Fix.Min(effectScale, Fix.Lerp(effectScale, Fix.One, scaleLossSpeed));
			ScaleEffect(effectScale);
			DPhysicsRoundedRect dPhysicsRoundedRect = srr.DPhysicsShape();
			// Shrinks the real platform the same way, after ScaleEffect has restored its scale.
			dPhysicsRoundedRect.Scale = Fix.Min(dPhysicsRoundedRect.Scale, Fix.Lerp(dPhysicsRoundedRect.Scale, Fix.One, scaleLossSpeed));
		}
		time += SimDeltaTime;
		// The curves are read with accumulated seconds, so their time axis runs from 0 to
		// duration.
		float progress = progressAnim01.Evaluate((float)time);
		Color color = flashSpriteRen.color;
		color.a = flashAlphaAnim.Evaluate((float)time);
		float fadeMultiplier = 1f;
		if (!srrStillAlive)
		{
			// Linear fade from the destroy moment to duration. Destroyed at 1.0 with duration 2.0,
			// at time 1.5 this gives 0.5.
			fadeMultiplier = 1f - (float)(time - srrDestroyedTimestamp) / (float)(duration - srrDestroyedTimestamp);
			color.a *= fadeMultiplier;
		}
		flashSpriteRen.color = color;
		if (platformShaderEffect != null)
		{
			Color shaderEffectColor = platformShaderEffect.color;
			if (resizable)
			{
				// The resizable overlay slides from this object's position toward the target. The
				// other kind is moved by the shader's _Progress01 value.
				platformShaderEffect.transform.position = Vector3.Lerp(fixTrans.transform.position, (Vector3)newPlatformPos, progress);
			}
			else
			{
				platformShaderEffect.material.SetFloat("_Progress01", progress);
			}
			shaderEffectColor.a = alphaAnim.Evaluate(progress) * fadeMultiplier;
			platformShaderEffect.color = shaderEffectColor;
			// Shake size grows with progress, up to 0.3 units times progress.
			if (time < duration)
			{
				platformShaderEffect.transform.position -= effectShake;
				effectShake = progress * (Vector3)UnityEngine.Random.insideUnitCircle * 0.3f;
				platformShaderEffect.transform.position += effectShake;
			}
		}
		if (spawnInEffect != null)
		{
			spawnInEffect.transform.position = (Vector3)newPlatformPos;
		}
		if (srr != null && !srr.IsDestroyed)
		{
			RoundedRect roundedRect = srr.DPhysicsShape().AsRoundedRect();
			// Casts with a bevel radius one unit larger, so bodies close to the copy's outline are
			// also pushed.
			roundedRect.radius += Fix.One;
			int hitCount = DetPhysics.Get().roundedRectCastRoundedRects(newPlatformPos, roundedRect, ref hitBuffer);
			for (int i = 0; i < hitCount; i++)
			{
				Vec2 pushDir = Vec2.NormalizedSafe(hitBuffer[i].fixTrans.position - srr.DPhysicsShape().position);
				BoplBody body = hitBuffer[i].fixTrans.GetComponent<BoplBody>();
				if (body != null)
				{
					// The force is divided by inverse mass, which multiplies it by mass, so every
					// body gets the same acceleration. An inverse mass of zero is treated as one
					// to avoid dividing by zero.
					body.AddForce(pushDir * platformOverlapForce / ((body.InverseMass != 0) ? body.InverseMass : Fix.One));
				}
				// Only objects that have AnimateVelocity get this call; others are skipped by the
				// null-conditional.
				hitBuffer[i].fixTrans.GetComponent<AnimateVelocity>()?.ActAsFloatingPlatformForAFrame();
				Tools.Debug_DrawLine_fu(hitBuffer[i].fixTrans.position, hitBuffer[i].fixTrans.position + pushDir * platformOverlapForce, Color.yellow);
			}
			DebugRR();
		}
		if (time > duration)
		{
			if (srr != null && !srr.IsDestroyed && !resizable)
			{
				Camera camera = null;
				RenderTexture targetTexture = null;
				// Takes the slime-trail camera from child 0 and clears its target texture while
				// the copy is made. It is put back afterwards and its contents are copied into the
				// clone's camera.
				if (!isBoulder)
				{
					camera = srr.transform.GetChild(0).GetComponent<PlatformSlimeTrailCamera>().GetComponent<Camera>();
					targetTexture = camera.targetTexture;
					camera.targetTexture = null;
				}
				DPhysicsRoundedRect dPhysicsShape = srr.DPhysicsShape();
				// Set while duplicating and cleared afterwards. The copy's shape is then set up by
				// the explicit Initialize call further down.
				dPhysicsShape.manuallyCallInit = true;
				List<Transform> terrainChildren = new List<Transform>();
				Transform platformTransform = srr.gameObject.transform;
				for (int j = 0; j < platformTransform.childCount; j++)
				{
					Transform child = platformTransform.GetChild(j);
					// Children on the LethalTerrain or NonLethalTerrain layers are taken off the
					// platform while it is duplicated and put back afterwards.
					if (child.gameObject.layer == LayerMask.NameToLayer("LethalTerrain") || child.gameObject.layer == LayerMask.NameToLayer("NonLethalTerrain"))
					{
						terrainChildren.Add(child);
					}
				}
				for (int k = 0; k < terrainChildren.Count; k++)
				{
					terrainChildren[k].parent = null;
				}
				DetPhysics.Get().DeleteObjectFromDuplicateListWithId(hierarchyNumberOfGunTransform, 20);
				GameObject clone = ShootDuplicator.DuplicateObject(newPlatformPos, srr.gameObject, 1800, allowOnlyASingleCopyWithInifinteLifespan: true, hierarchyNumberOfGunTransform);
				for (int l = 0; l < terrainChildren.Count; l++)
				{
					terrainChildren[l].parent = platformTransform;
				}
				dPhysicsShape.manuallyCallInit = false;
				if (!isBoulder)
				{
					camera.targetTexture = targetTexture;
				}
				if (!isBoulder)
				{
					Camera cloneCamera = clone.transform.GetChild(0).GetComponent<PlatformSlimeTrailCamera>().GetComponent<Camera>();
					Graphics.CopyTexture(camera.targetTexture, cloneCamera.targetTexture);
				}
				StickyRoundedRectangle cloneSrr = clone.GetComponent<StickyRoundedRectangle>();
				cloneSrr.GetGroundBody();
				DPhysicsRoundedRect dPhysicsShape2 = cloneSrr.DPhysicsShape();
				// Divides the measured size by the scale it was measured at, then sets Scale back
				// to that value. Extents of 4 measured at scale 2 store 2, and Scale 2 restores 4.
				dPhysicsShape2.radius = originalRadius / srrScaleOnInitialize;
				dPhysicsShape2.SetExtents(originalExtents / srrScaleOnInitialize);
				dPhysicsShape2.Initialize();
				dPhysicsShape2.Scale = srrScaleOnInitialize;
				dPhysicsShape2.rotation = srrRotationOnInitialize;
			}
			else if (srr != null && !srr.IsDestroyed && resizable)
			{
				DPhysicsRoundedRect dPhysicsShape3 = srr.DPhysicsShape();
				dPhysicsShape3.manuallyCallInit = true;
				List<Transform> terrainChildren = new List<Transform>();
				Transform platformTransform = srr.gameObject.transform;
				for (int m = 0; m < platformTransform.childCount; m++)
				{
					Transform child = platformTransform.GetChild(m);
					if (child.gameObject.layer == LayerMask.NameToLayer("LethalTerrain") || child.gameObject.layer == LayerMask.NameToLayer("NonLethalTerrain"))
					{
						terrainChildren.Add(child);
					}
				}
				for (int n = 0; n < terrainChildren.Count; n++)
				{
					terrainChildren[n].parent = null;
				}
				DetPhysics.Get().DeleteObjectFromDuplicateListWithId(hierarchyNumberOfGunTransform, 20);
				GameObject clone = ShootDuplicator.DuplicateObject(newPlatformPos, srr.gameObject, 1800, allowOnlyASingleCopyWithInifinteLifespan: true, hierarchyNumberOfGunTransform);
				for (int i = 0; i < terrainChildren.Count; i++)
				{
					terrainChildren[i].parent = platformTransform;
				}
				dPhysicsShape3.manuallyCallInit = false;
				StickyRoundedRectangle cloneSrr = clone.GetComponent<StickyRoundedRectangle>();
				BoplBody groundBody = cloneSrr.GetGroundBody();
				DPhysicsRoundedRect dPhysicsShape4 = cloneSrr.DPhysicsShape();
				FixTransform cloneFixTrans = groundBody.GetComponent<FixTransform>();
				// Gives the clone's transform the source's localScale, then syncs it after the
				// shape is rebuilt.
				cloneFixTrans.startScale = effectOrigScale;
				dPhysicsShape4.Initialize();
				dPhysicsShape4.Scale = srrScaleOnInitialize;
				dPhysicsShape4.rotation = srrRotationOnInitialize;
				cloneFixTrans.SyncTransform();
				// Uses the burst created in the pre-spawn window so it follows the clone's
				// transform.
				FollowTransform followTransform = spawnInEffect.gameObject.AddComponent<FollowTransform>();
				followTransform.Leader = clone.transform;
				followTransform.DestroyWhenLeaderIsDestroyed = false;
				followTransform.transform.position = Vector3.zero;
				followTransform.Init();
				// Passes height first, then width, then radius, all measured in the last
				// ScaleEffect.
				dPhysicsShape4.GetComponent<ResizablePlatform>().ResizePlatform(originalExtents.y, originalExtents.x, originalRadius);
			}
			if (spawnInEffect != null)
			{
				spawnInEffect.transform.position = (Vector3)newPlatformPos;
			}
			SelfDestruct();
		}
		else if (!hasSpawnedPlatformEffect && time > duration - (Fix)0.35f && srr != null && !srr.IsDestroyed)
		{
			AudioManager.Get().Play("duplicatePlatform");
			hasSpawnedPlatformEffect = true;
			if (resizable)
			{
				SpawnOnSpawnEffectResizable();
			}
			else
			{
				SpawnOnSpawnEffect();
			}
		}
	}

	/// <summary>
	/// Also destroys the overlay, so platformShaderEffect must already exist, which Initialize
	/// ensures.
	/// </summary>
	public void SelfDestruct()
	{
		Updater.DestroyFix(base.gameObject);
		UnityEngine.Object.Destroy(platformShaderEffect.gameObject);
	}

	private void SpawnOnSpawnEffect()
	{
		spawnInEffect = UnityEngine.Object.Instantiate(platformSpawnInEffectPrefab, (Vector3)newPlatformPos, srr.transform.rotation);
		spawnInEffect.transform.localScale = new Vector3(2.5f * effectOrigScale.x, 2.5f * effectOrigScale.y, 1f);
		// Child 1 holds the burst particle system and child 0 holds the flash.
		ParticleSystem burstParticles = spawnInEffect.transform.GetChild(1).GetComponent<ParticleSystem>();
		ParticleSystem.ShapeModule shape = burstParticles.shape;
		// Half size of the platform on each axis: extents plus the bevel radius.
		Vector2 halfSize = (Vector2)(originalExtents + originalRadius * new Vec2(Fix.One, Fix.One));
		// Divides by the effect's 2.5× transform scale so the emitter shape matches the platform's
		// full size.
		shape.scale = 2f * (new Vector3((float)halfSize.x, (float)halfSize.y, 1f) / spawnInEffect.transform.localScale.x);
		ParticleSystem.EmissionModule emission = burstParticles.emission;
		ParticleSystem.Burst burst = emission.GetBurst(0);
		// Burst count is the square root of the larger side. A side of 16 gives 4 particles.
		burst.count = (ParticleSystem.MinMaxCurve)Mathf.Sqrt(Mathf.Max(shape.scale.y, shape.scale.x));
		emission.SetBurst(0, burst);
		ParticleSystem.MainModule main = spawnInEffect.transform.GetChild(0).GetComponent<ParticleSystem>().main;
		main.startSizeX = (ParticleSystem.MinMaxCurve)(halfSize.x * platformSpawnFlashScale / effectOrigScale.x);
		main.startSizeY = (ParticleSystem.MinMaxCurve)(halfSize.y * platformSpawnFlashScale / effectOrigScale.y);
		// Converts the effect's z rotation from degrees to radians and negates it for the
		// particles.
		main.startRotation = (ParticleSystem.MinMaxCurve)((0f - spawnInEffect.transform.rotation.eulerAngles.z) * ((float)Math.PI / 180f));
		spawnInEffect.Play();
	}

	private void SpawnOnSpawnEffectResizable()
	{
		spawnInEffect = UnityEngine.Object.Instantiate(platformSpawnInEffectPrefab, (Vector3)newPlatformPos, srr.transform.rotation);
		spawnInEffect.transform.localScale = new Vector3(1f, 1f, 1f);
		ParticleSystem burstParticles = spawnInEffect.transform.GetChild(1).GetComponent<ParticleSystem>();
		ParticleSystem.ShapeModule shape = burstParticles.shape;
		// Reads sizes from the live shape, not from the sizes stored in ScaleEffect.
		Vector2 halfSize = (Vector2)(srr.DPhysicsShape().CalcExtents() + srr.DPhysicsShape().radius * new Vec2(Fix.One, Fix.One));
		shape.scale = 2f * new Vector3((float)halfSize.x, (float)halfSize.y, 1f);
		ParticleSystem.EmissionModule emission = burstParticles.emission;
		ParticleSystem.Burst burst = emission.GetBurst(0);
		burst.count = (ParticleSystem.MinMaxCurve)Mathf.Sqrt(Mathf.Max(shape.scale.y, shape.scale.x));
		emission.SetBurst(0, burst);
		ParticleSystem.MainModule main = burstParticles.main;
		main.startSize = main.startSize.constant * 2f;
		ParticleSystem flashParticles = spawnInEffect.transform.GetChild(0).GetComponent<ParticleSystem>();
		float platformScale = (float)srr.DPhysicsShape().Scale;
		ParticleSystem.MainModule flashMain = flashParticles.main;
		// Multiplies by the shape's Scale and by 50, because this effect keeps a transform scale
		// of one.
		flashMain.startSizeX = (ParticleSystem.MinMaxCurve)(platformScale * 50f * halfSize.x * platformSpawnFlashScale / effectOrigScale.x);
		flashMain.startSizeY = (ParticleSystem.MinMaxCurve)(platformScale * 50f * halfSize.y * platformSpawnFlashScale / effectOrigScale.y);
		flashMain.startRotation = (ParticleSystem.MinMaxCurve)((0f - spawnInEffect.transform.rotation.eulerAngles.z) * ((float)Math.PI / 180f));
		spawnInEffect.Play();
	}

	/// <summary>
	/// Draws the target outline in the editor: horizontal edges across the inner width at the outer
	/// height, and vertical edges across the inner height at the outer width. The rounded corners
	/// are not drawn.
	/// </summary>
	private void DebugRR()
	{
		if (srr == null)
		{
			return;
		}
		DPhysicsRoundedRect dPhysicsRoundedRect = srr.DPhysicsShape();
		Fix one = Fix.One;
		Vec2 extents = dPhysicsRoundedRect.CalcExtents() * one;
		Vector3 outerRight = srr.transform.right * ((float)extents.x + (float)dPhysicsRoundedRect.radius * (float)one);
		Vector3 outerUp = srr.transform.up * ((float)extents.y + (float)dPhysicsRoundedRect.radius * (float)one);
		Vector3 innerRight = srr.transform.right * (float)extents.x;
		Vector3 innerUp = srr.transform.up * (float)extents.y;
		Vector3 center = (Vector3)newPlatformPos;
		Vector3 topRight = center + innerRight + outerUp;
		Vector3 topLeft = center - innerRight + outerUp;
		Vector3 bottomRight = center + innerRight - outerUp;
		Vector3 bottomLeft = center - innerRight - outerUp;
		Debug.DrawLine(topRight, topLeft);
		Debug.DrawLine(bottomRight, bottomLeft);
		topRight = center + outerRight + innerUp;
		topLeft = center - outerRight + innerUp;
		bottomRight = center + outerRight - innerUp;
		bottomLeft = center - outerRight - innerUp;
		Debug.DrawLine(topLeft, bottomLeft);
		Debug.DrawLine(topRight, bottomRight);
	}
}
