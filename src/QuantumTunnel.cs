using System;
using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;

public class QuantumTunnel : MonoUpdatable
{
	/// <summary>
	/// UpdateSim destroys this tunnel as soon as this reference becomes null.
	/// </summary>
	[HideInInspector]
	public GameObject Victim;

	/// <summary>
	/// Alpha of the victim's renderer, read in Init; both animation phases multiply the opacity
	/// curve by it, so a partly transparent victim stays partly transparent.
	/// </summary>
	private float originalAlpha = 1f;

	private Fix LifeSpan;

	private bool IsInitialized;

	private Fix age;

	private Sprite sprite;

	private SpriteRenderer spriteRen;

	private FixTransform fixTrans;

	public AnimationCurve ScaleAnim;

	public AnimationCurve OpacityAnim;

	private Vector3 originalScale;

	private Fix victimRotation;

	/// <summary>
	/// Starts at -1 so a tunnel set up only through Init never waits in UpdateSim; only DelayedInit
	/// sets a positive value.
	/// </summary>
	private Fix delay = -Fix.One;

	private Fix DelayTimePassed = Fix.Zero;

	private BoplBody victimBoplBody;

	private PlayerBody victimPlayerBody;

	private FixTransform victimFixTrans;

	/// <summary>
	/// LifeSpan held by DelayedInit until the delay passes and UpdateSim forwards it to Init.
	/// </summary>
	private Fix delayedParameter2;

	private Material delayedParameter3;

	/// <summary>
	/// Cleared after the first relocation in the reappear phase, so the victim is moved only once
	/// per tunnel.
	/// </summary>
	private bool isPlayer;

	/// <summary>
	/// Makes the second sound play once, at the start of the reappear phase, rather than every
	/// tick.
	/// </summary>
	private bool hasPlayedTeleport2;

	public ParticleSystem onPlayerHitParticlePrefab;

	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		this.spriteRen = base.GetComponent<SpriteRenderer>();
		this.fixTrans = base.GetComponent<FixTransform>();
	}

	/// <summary>
	/// Only stores the victim and parameters and leaves the victim untouched and visible; UpdateSim
	/// counts DelayTimePassed up to delay and then calls Init, always with isPlayer false.
	/// </summary>
	public void DelayedInit(GameObject victim, Fix lifeSpan, Fix delay, Material onDissapearResizableWallMaterail = null)
	{
		this.delay = delay;
		this.DelayTimePassed = Fix.Zero;
		this.IsInitialized = false;
		this.Victim = victim;
		this.delayedParameter2 = lifeSpan;
		this.delayedParameter3 = onDissapearResizableWallMaterail;
	}

	public void Init(GameObject victim, Fix lifeSpan, Material onDisappearResizableWallMaterial = null, bool isPlayer = false)
	{
		this.isPlayer = isPlayer;
		this.victimBoplBody = victim.GetComponent<BoplBody>();
		this.victimPlayerBody = victim.GetComponent<PlayerBody>();
		this.victimFixTrans = victim.GetComponent<FixTransform>();
		// A victim whose transform is already destroyed cannot be hidden, so only this component
		// is removed and no setup happens.
		bool victimDestroyed = this.victimFixTrans.IsDestroyed;
		if (victimDestroyed)
		{
			Updater.DestroyFix(this);
		}
		else
		{
			bool hasBoplBody = this.victimBoplBody != null;
			if (hasBoplBody)
			{
				// Rotation comes from whichever body the victim has; BoplBody is checked first,
				// and PlayerBody only when there is no BoplBody.
				this.victimRotation = this.victimBoplBody.rotation;
				bool victimIsPlayer = isPlayer;
				if (victimIsPlayer)
				{
					BounceBall bounceBall = this.victimBoplBody.GetComponent<BounceBall>();
					bool hasBounceBall = bounceBall != null;
					if (hasBounceBall)
					{
						// Attaching to null detaches the bounce ball's rope so it is not left tied
						// to a hidden object.
						bounceBall.AttachRope(null, bounceBall.topAttachment);
					}
				}
			}
			else
			{
				bool hasPlayerBody = this.victimPlayerBody != null;
				if (hasPlayerBody)
				{
					this.victimRotation = this.victimPlayerBody.rotation;
					// Only a rope body that exists and is enabled is detached.
					bool hasEnabledRope = this.victimPlayerBody.ropeBody != null && this.victimPlayerBody.ropeBody.enabled;
					if (hasEnabledRope)
					{
						this.victimPlayerBody.AttachRope(null, this.victimPlayerBody.topAttachment);
					}
					MagnetGun magnetGun = this.victimPlayerBody.GetComponent<MagnetGun>();
					bool hasMagnetGun = magnetGun != null && !magnetGun.IsDestroyed;
					if (hasMagnetGun)
					{
						// Whatever the victim's magnet gun holds is released before the victim
						// disappears.
						magnetGun.OnItemWasStolen();
					}
				}
			}
			IPlayerIdHolder playerIdHolder = victim.GetComponent<IPlayerIdHolder>();
			this.LifeSpan = lifeSpan;
			this.Victim = victim;
			// Setting this flag ends the delay wait in UpdateSim and starts the age-driven
			// animation from zero.
			this.IsInitialized = true;
			this.age = Fix.Zero;
			this.hasPlayedTeleport2 = false;
			SpriteRenderer victimRenderer = victim.GetComponentInChildren<SpriteRenderer>();
			bool hasVictimRenderer = victimRenderer != null;
			if (hasVictimRenderer)
			{
				this.spriteRen.sprite = victimRenderer.sprite;
				this.spriteRen.sortingLayerID = victimRenderer.sortingLayerID;
				this.spriteRen.sortingOrder = victimRenderer.sortingOrder;
				this.spriteRen.flipX = victimRenderer.flipX;
				this.spriteRen.flipY = victimRenderer.flipY;
				this.originalAlpha = victimRenderer.color.a;
				this.spriteRen.material.SetVector("_UVCenter", new Vector4(0.5f, 0.5f, 1f, 1f));
			}
			bool hasWallMaterial = onDisappearResizableWallMaterial != null;
			if (hasWallMaterial)
			{
				// Resizable walls get their own material, and its shader receives the wall's
				// scale, corner radius and extents so it draws the rounded shape at the right
				// size.
				this.spriteRen.material = onDisappearResizableWallMaterial;
				DPhysicsRoundedRect roundedRect = victim.GetComponent<DPhysicsRoundedRect>();
				bool hasRoundedRect = roundedRect != null;
				if (hasRoundedRect)
				{
					Vec2 extents = roundedRect.CalcExtents();
					this.spriteRen.material.SetFloat("_Scale", victim.transform.localScale.x);
					this.spriteRen.material.SetFloat("_BevelRadius", (float)roundedRect.radius);
					this.spriteRen.material.SetFloat("_RWidth", (float)extents.x);
					this.spriteRen.material.SetFloat("_RHeight", (float)extents.y);
				}
			}
			base.transform.localScale = victim.transform.localScale;
			this.victimFixTrans.rotation = this.victimFixTrans.rotation;
			this.fixTrans.SyncTransform();
			// lossyScale is the world scale, so the shrink starts from the victim's on-screen size
			// even when its parents are scaled.
			this.originalScale = victim.transform.lossyScale;
			// Deactivating hides the victim and takes it out of play until UpdateSim reactivates
			// it.
			victim.SetActive(false);
			AudioManager.Get().Play("teleport");
		}
	}

	public override void Init()
	{
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
		bool victimMissing = this.Victim == null;
		if (victimMissing)
		{
			Updater.DestroyFix(base.gameObject);
		}
		else
		{
			// Waits only while not yet initialised and with a positive delay; elapsed time is
			// scaled by PlayerTimeScale, so slowed player time also stretches the wait.
			bool isWaitingForDelay = !this.IsInitialized && this.delay > Fix.Zero;
			if (isWaitingForDelay)
			{
				this.DelayTimePassed += SimDeltaTime * GameTime.PlayerTimeScale;
				bool delayElapsed = this.DelayTimePassed > this.delay;
				if (delayElapsed)
				{
					this.Init(this.Victim, this.delayedParameter2, this.delayedParameter3, false);
				}
			}
			bool isInitialized = this.IsInitialized;
			if (isInitialized)
			{
				// Lifetime ends on the first tick where age is strictly greater than LifeSpan; the
				// victim is reactivated before the tunnel object is destroyed.
				bool lifeSpanOver = this.age > this.LifeSpan;
				if (lifeSpanOver)
				{
					this.Victim.SetActive(true);
					Updater.DestroyFix(base.gameObject);
				}
				this.age += GameTime.PlayerTimeScale * SimDeltaTime;
				this.fixTrans.position = this.victimFixTrans.position;
				this.fixTrans.rotation = this.victimFixTrans.rotation;
				// The time of ScaleAnim's last key sets the length of the reappear phase. Example:
				// LifeSpan 3 with the last key at 1 shrinks for age below 2 and reappears from 2
				// to 3.
				float time = this.ScaleAnim.keys[this.ScaleAnim.keys.Length - 1].time;
				bool isShrinking = this.age < this.LifeSpan - (Fix)time;
				if (isShrinking)
				{
					// While shrinking, both curves are sampled at the current age, and only x and
					// y of the original world scale are scaled.
					float shrinkScale = this.ScaleAnim.Evaluate((float)this.age);
					base.transform.localScale = new Vector3(shrinkScale * this.originalScale.x, shrinkScale * this.originalScale.y, this.originalScale.z);
					this.spriteRen.color = new Color(this.spriteRen.color.r, this.spriteRen.color.g, this.spriteRen.color.b, this.originalAlpha * this.OpacityAnim.Evaluate((float)this.age));
				}
				else
				{
					// Relocation happens on the first reappear tick, while the victim is still
					// inactive.
					bool shouldRelocatePlayer = this.isPlayer;
					if (shouldRelocatePlayer)
					{
						Vec2 oldPosition = this.victimFixTrans.position;
						this.determinePlayerReleasePosition();
						Vec2 newPosition = this.victimFixTrans.position;
						this.spawnPlayerMoveEffect(oldPosition, newPosition);
						this.isPlayer = false;
					}
					bool teleport2NotPlayed = !this.hasPlayedTeleport2;
					if (teleport2NotPlayed)
					{
						AudioManager.Get().Play("teleport2");
						this.hasPlayedTeleport2 = true;
					}
					// Remaining time, clamped to 0..1, plays the curves backwards. Example:
					// LifeSpan 3 and age 2.6 give 0.4, and the value moves toward the curve's
					// start as age reaches LifeSpan.
					float timeLeft = Mathf.Clamp01((float)this.LifeSpan - (float)this.age);
					float reappearScale = this.ScaleAnim.Evaluate(timeLeft);
					base.transform.localScale = new Vector3(reappearScale * this.originalScale.x, reappearScale * this.originalScale.y, this.originalScale.z);
					this.spriteRen.color = new Color(this.spriteRen.color.r, this.spriteRen.color.g, this.spriteRen.color.b, this.originalAlpha * this.OpacityAnim.Evaluate(timeLeft));
				}
			}
		}
	}

	private void spawnPlayerMoveEffect(Vec2 from, Vec2 to)
	{
		// The streak appears only when the squared move distance is over 5, which means a move
		// longer than about 2.24 units.
		float minSqrDistance = 5f;
		Vector3 displacement = (Vector3)to - (Vector3)from;
		bool isFarEnough = displacement.sqrMagnitude > minSqrDistance;
		if (isFarEnough)
		{
			// Particles start at the old position. The orbital offset is set to the displacement,
			// with a ±0.5 spread on y, and a negative radial velocity pulls the particles toward
			// that offset.
			ParticleSystem particleSystem = Instantiate<ParticleSystem>(this.onPlayerHitParticlePrefab, (Vector3)from, Quaternion.identity);
			ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = particleSystem.velocityOverLifetime;
			velocityOverLifetime.orbitalOffsetX = new ParticleSystem.MinMaxCurve
			{
				constantMin = displacement.x,
				constantMax = displacement.x,
				mode = ParticleSystemCurveMode.TwoConstants
			};
			velocityOverLifetime.orbitalOffsetY = new ParticleSystem.MinMaxCurve
			{
				constantMin = displacement.y - 0.5f,
				constantMax = displacement.y + 0.5f,
				mode = ParticleSystemCurveMode.TwoConstants
			};
			// Particles should cover the distance in 0.25 seconds, so the speed needed is the
			// distance divided by 0.25.
			float particleLifetime = 0.25f;
			float particleSpeed = displacement.magnitude / particleLifetime;
			// A speed above 100 is used as is, with the prefab's lifetime. Otherwise the speed is
			// set to 100 and the lifetime becomes distance / 100. Example: a distance of 10 gives
			// 40, so radial is -100 and lifetime 0.1; a distance of 30 gives radial -120.
			bool exceedsMaxSpeed = particleSpeed > 100f;
			if (exceedsMaxSpeed)
			{
				velocityOverLifetime.radial = -particleSpeed;
			}
			else
			{
				particleSpeed = -100f;
				velocityOverLifetime.radial = particleSpeed;
				particleLifetime = -Mathf.Abs(displacement.magnitude) / particleSpeed;
				ParticleSystem.MainModule main = particleSystem.main;
				main.startLifetime = particleLifetime;
			}
		}
	}

	private void determinePlayerReleasePosition()
	{
		// Grounded players are put on a random nearby platform surface; airborne players go to a
		// random free point in a box around the nearby platforms.
		PlayerPhysics playerPhysics = this.victimFixTrans.GetComponent<PlayerPhysics>();
		PhysicsBodyList<RoundedRect> roundedRects = DetPhysics.Get().roundedRects;
		DetPhysics detPhysics = DetPhysics.Get();
		bool isGrounded = playerPhysics != null && playerPhysics.IsGrounded();
		if (isGrounded)
		{
			Vec2 position = this.victimFixTrans.position;
			List<int> candidateIndices = new List<int>(detPhysics.roundedRects.Length);
			// A platform counts only if its point closest to (0, 1000) lies more than half a unit
			// above the water.
			Fix minSurfaceY = SceneBounds.WaterHeight + (Fix)0.5;
			Vec2 farUpPoint = new Vec2(Fix.Zero, (Fix)1000L);
			for (int i = 0; i < detPhysics.roundedRects.Length; i++)
			{
				bool isCandidate = DetPhysics.IsActive(detPhysics.roundedRects.physicsParents[i]) && SceneBounds.IsInSceneBounds(detPhysics.roundedRects.colliders[i].Pos()) && detPhysics.roundedRects.colliders[i].GetClosestPoint(farUpPoint).y > minSurfaceY;
				if (isCandidate)
				{
					Vec2 candidatePos = detPhysics.roundedRects.colliders[i].Pos();
					// Platforms whose x is farther from the victim than BlastZone_YMax are
					// skipped; this y bound is used here as the horizontal range.
					bool isTooFarHorizontally = Fix.Abs(candidatePos.x - this.victimFixTrans.position.x) > SceneBounds.BlastZone_YMax;
					if (isTooFarHorizontally)
					{
						Tools.Debug_DrawLine(candidatePos, new Vec2((Fix)0L, (Fix)1000L), Color.red, 10f);
					}
					else
					{
						candidateIndices.Add(i);
					}
				}
			}
			bool noCandidates = candidateIndices.Count == 0;
			// If there is no candidate, or the picked platform has no StickyRoundedRectangle, the
			// victim keeps its position.
			if (!noCandidates)
			{
				int randomPick = Updater.RandomInt(0, candidateIndices.Count);
				int rectIndex = candidateIndices[randomPick];
				PhysicsParent physicsParent = detPhysics.roundedRects.physicsParents[rectIndex];
				StickyRoundedRectangle platform = physicsParent.fixTrans.GetComponent<StickyRoundedRectangle>();
				bool noStickyPlatform = platform == null;
				if (!noStickyPlatform)
				{
					// Up to ten random spots along the surface are tried; each puts the player's
					// centre one radius out along the surface normal.
					for (int j = 0; j < 10; j++)
					{
						Fix localPlayerPos = Updater.RandomFix(Fix.Zero, Fix.One);
						Vec2 surfacePoint = platform.PositionFromLocalPlayerPos(localPlayerPos, Fix.Zero);
						Vec2 playerCenter = surfacePoint + platform.currentNormal(surfacePoint) * playerPhysics.radius;
						bool isBlocked = false;
						for (int k = 0; k < detPhysics.roundedRects.Length; k++)
						{
							Tools.Debug_DrawPos(surfacePoint, Color.blue, 2f);
							Tools.Debug_DrawLine(surfacePoint, playerCenter, Color.black, 2f);
							// A spot is blocked when the player's centre lies inside any rect
							// other than the chosen platform; rects are told apart by
							// hierarchyNumber.
							bool overlapsOtherRect = detPhysics.roundedRects.physicsParents[k].hierarchyNumber != physicsParent.hierarchyNumber && detPhysics.roundedRects.colliders[k].OverlapPoint(playerCenter);
							if (overlapsOtherRect)
							{
								isBlocked = true;
								break;
							}
						}
						bool isValidSpot = surfacePoint.y > minSurfaceY && SceneBounds.IsInSceneBounds(surfacePoint) && !isBlocked;
						if (isValidSpot)
						{
							// Attaching sets the body's position, which is then copied back into
							// the victim's transform.
							playerPhysics.AttachToGround(platform, surfacePoint);
							this.victimFixTrans.position = playerPhysics.GetPlayerBody().position;
							return;
						}
					}
					// When all ten tries fail, the victim goes to the platform's point closest to
					// (0, 1000), without being attached to it.
					this.victimFixTrans.position = detPhysics.roundedRects.colliders[rectIndex].GetClosestPoint(farUpPoint);
				}
			}
		}
		else
		{
			// The average centre of every rounded rect, active or not, sets the box floor 4 units
			// below it.
			Vec2 centerAverage = Vec2.zero;
			for (int l = 0; l < roundedRects.Length; l++)
			{
				centerAverage += roundedRects.colliders[l].Pos();
			}
			centerAverage /= (Fix)(long)roundedRects.Length;
			Tools.Debug_DrawPos(centerAverage, Color.red, 10f);
			Fix minSpawnY = centerAverage.y - (Fix)4L;
			// The start values are reversed, so the first nearby platform replaces both of them.
			Fix maxX = SceneBounds.BlastZone_XMin;
			Fix minX = SceneBounds.BlastZone_XMax;
			int nearbyRectCount = 0;
			for (int m = 0; m < detPhysics.roundedRects.Length; m++)
			{
				bool isRectActive = DetPhysics.IsActive(detPhysics.roundedRects.physicsParents[m]);
				if (isRectActive)
				{
					Vec2 rectPos = detPhysics.roundedRects.colliders[m].Pos();
					bool isRectTooFar = Fix.Abs(rectPos.x - this.victimFixTrans.position.x) > SceneBounds.BlastZone_YMax;
					if (isRectTooFar)
					{
						Tools.Debug_DrawPos(rectPos, Color.red, 10f);
					}
					else
					{
						nearbyRectCount++;
						AABB aabb = PhysTools.ComputeBoundingBox(detPhysics.roundedRects.colliders[m], m);
						Tools.Debug_DrawAABB(aabb, Color.green, 10f);
						// maxX ends up at the largest right edge and minX at the smallest left
						// edge, so the box spans every nearby platform. minX acts as the minimum
						// x.
						maxX = Fix.Max(maxX, aabb.max.x);
						minX = Fix.Min(minX, aabb.min.x);
					}
				}
			}
			bool noUsableBox = nearbyRectCount == 0 || maxX < minX;
			if (noUsableBox)
			{
				// With no nearby platform, the box spans 30 units to each side of the victim.
				maxX = this.victimFixTrans.position.x + (Fix)30L;
				minX = this.victimFixTrans.position.x - (Fix)30L;
			}
			// The box floor is the higher of the average-based floor and one unit above the water;
			// the top is 1.7 below the camera's upper bound.
			Vec2 spawnMin = new Vec2(minX, Fix.Max(minSpawnY, SceneBounds.WaterHeight + Fix.One));
			Vec2 spawnMax = new Vec2(maxX, SceneBounds.Camera_YMax - (Fix)1.7);
			Tools.Debug_DrawAABB(new AABB
			{
				min = spawnMin,
				max = spawnMax
			}, Color.red, 10f);
			Vec2 spawnPos = this.victimFixTrans.position;
			// An inverted axis is collapsed to its max value, so RandomFix always gets an ordered
			// range.
			bool isInvertedX = spawnMin.x > spawnMax.x;
			if (isInvertedX)
			{
				spawnMin.x = spawnMax.x;
			}
			bool isInvertedY = spawnMin.y > spawnMax.y;
			if (isInvertedY)
			{
				spawnMin.y = spawnMax.y;
			}
			// Up to ten random points are drawn, and the first one outside every rounded rect is
			// kept; if none is free, the last point drawn is used.
			for (int n = 0; n < 10; n++)
			{
				Fix randomX = Updater.RandomFix(spawnMin.x, spawnMax.x);
				Fix randomY = Updater.RandomFix(spawnMin.y, spawnMax.y);
				spawnPos = new Vec2(randomX, randomY);
				bool isFreeSpot = !(bool)detPhysics.PointCheckAllRoundedRects(spawnPos);
				if (isFreeSpot)
				{
					break;
				}
			}
			this.victimFixTrans.position = spawnPos;
			PlayerBody playerBody = this.victimFixTrans.GetComponent<PlayerBody>();
			bool hasPlayerBody = playerBody != null;
			if (hasPlayerBody)
			{
				// Clearing self-imposed velocity stops the player from carrying its old movement
				// to the new spot.
				playerBody.selfImposedVelocity = Vec2.zero;
			}
		}
	}

	private void determinePlayerReleasePosition_old()
	{
		PlayerPhysics playerPhysics = this.victimFixTrans.GetComponent<PlayerPhysics>();
		Vec2 releasePos = this.victimFixTrans.position + Updater.RandomInsideUnitCircle() * (Fix)6L;
		bool hasPlayerPhysics = playerPhysics != null;
		if (hasPlayerPhysics)
		{
			playerPhysics.UnGround(true, true);
		}
		RaycastInformation raycastInformation = DetPhysics.Get().PointCheckAllRoundedRects(releasePos);
		bool hitRect = (bool)raycastInformation;
		if (hitRect)
		{
			StickyRoundedRectangle platform = raycastInformation.pp.fixTrans.GetComponent<StickyRoundedRectangle>();
			bool isStickyPlatform = platform != null;
			if (isStickyPlatform)
			{
				releasePos = platform.GetClosestPoint(releasePos);
			}
		}
		this.victimFixTrans.position = releasePos;
	}
}
