/*
 * Implements a duplicating ray gun. Shoot casts a fixed-point ray from the firepoint and handles
 * water: a hit on the water surface re-fires a mirrored ray, and a shot from below the water
 * redirects the hit onto the shooter itself. ApplyDuplicationEffect then chooses a branch by the
 * layer name of the hit object. Depending on that layer it clones the object, spawns a boulder or
 * platform effect from a wall, or changes an orb's type. Clones pass through duplicateBoplBody or
 * duplicateObjectWithEffect into the static DuplicateObject, which sets each clone's deletion
 * lifespan. Particle systems are created in Awake and must be destroyed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;

public class ShootDuplicator : MonoBehaviour, IGun
{
	/// <summary>
	/// Length of every ray cast and of the beam effect drawn on a miss.
	/// </summary>
	private Fix maxDistance = (Fix)100L;
	/// <summary>
	/// Passed as the radius argument to DetPhysics.RaycastToClosestTriple.
	/// </summary>
	public Fix tripleRaycastRadius;
	public LayerMask collisionMask;
	/// <summary>
	/// Used instead of collisionMask for the recursive shot that starts on the water surface, so
	/// water is left out of that cast.
	/// </summary>
	public LayerMask collisionMaskNoWater;
	public float raycastEffectSpacing;
	/// <summary>
	/// Size threshold for both platform extents in the old platform behaviour, below which world
	/// axes replace the platform's own axes.
	/// </summary>
	public Fix f005 = (Fix)0.05;
	/// <summary>
	/// Fan angle for projectile clones; FanOut turns it into offsets of ±0.32 and ±0.96.
	/// </summary>
	public Fix f032 = (Fix)0.32;
	/// <summary>
	/// Near and far distance written into the hit when a water shot is redirected onto the shooter.
	/// </summary>
	public Fix f001 = (Fix)0.01;
	/// <summary>
	/// Slerp factor toward the surface normal for a cloned player, and the surface offset for a
	/// cloned rocket engine.
	/// </summary>
	public Fix f03 = (Fix)0.3;
	public Fix f022 = (Fix)0.22;
	public GameObject WaterExplosion;
	public GameObject WaterRing;
	private ParticleSystem rayParticle;
	private ParticleSystem onHitParticle;
	/// <summary>
	/// Size of the spawn particle pool; the loops in Awake and OnDestroy use the same count of 10.
	/// Each clone index picks one slot, so valid indices run from 0 to 9.
	/// </summary>
	private const int MaxSpawnParticles = 10;
	/// <summary>
	/// Pooled spawn-in effects. Clone index i plays slot i, and single spawns of terrain,
	/// explosions and bounce balls always reuse slot 0.
	/// </summary>
	private ParticleSystem[] onSpawnParticle;
	public ParticleSystem RaycastParticlePrefab;
	public ParticleSystem OnHitParticlePrefab;
	public ParticleSystem onSpawnParticlePrefab;
	public BoplBody bounceBallPrefab;
	/// <summary>
	/// Start sizes and shape radius are copied from the spawn particle prefab in Awake.
	/// </summary>
	private float spawnInParticleScaleX;
	private float spawnInParticleScaleY;
	private float spawnInParticleRadius;
	private FixTransform fixTrans;
	/// <summary>
	/// True spawns a DuplicatePlatformEffect next to a hit platform; false launches a Boulder off
	/// its surface.
	/// </summary>
	public bool useOldPlatformBehaviour;
	public Boulder boulderPrefab;
	public NamedSpriteList boulderSprites;
	/// <summary>
	/// Multiplied by the surface normal at the hit point to give a boulder its starting velocity.
	/// </summary>
	public Fix boulderSpeed;
	public ParticleSystem wallSparkParticlePrefab;
	/// <summary>
	/// Used as the platform shake duration, the wall spark particle duration and the duration
	/// handed to DuplicatePlatformEffect.
	/// </summary>
	public Fix PlatformShakeDuration;
	public Fix platformShake;
	public DuplicatePlatformEffect platformEffect;
	/// <summary>
	/// Added to the hit distance before halving, so the beam shape reaches 0.75 units past each end
	/// when the value is 1.5.
	/// </summary>
	public float trailEffectOffset = 1.5f;
	/// <summary>
	/// Default lifespan in frames for clones; the same value appears as the literal 1800 in the
	/// calls below.
	/// </summary>
	public const int lifespanFrames = 1800;

	/// <summary>
	/// Creates the particle instances without a parent, so they do not go away with this object;
	/// OnDestroy has to destroy them.
	/// </summary>
	private void Awake()
	{
		this.rayParticle = UnityEngine.Object.Instantiate<ParticleSystem>(this.RaycastParticlePrefab);
		this.onHitParticle = UnityEngine.Object.Instantiate<ParticleSystem>(this.OnHitParticlePrefab);
		this.onSpawnParticle = new ParticleSystem[10];
		for (int i = 0; i < 10; i++)
		{
			this.onSpawnParticle[i] = UnityEngine.Object.Instantiate<ParticleSystem>(this.onSpawnParticlePrefab);
		}
		this.spawnInParticleScaleX = this.onSpawnParticlePrefab.main.startSizeX.constant;
		this.spawnInParticleScaleY = this.onSpawnParticlePrefab.main.startSizeY.constant;
		this.spawnInParticleRadius = this.onSpawnParticlePrefab.shape.radius;
		// Its Scale later sizes a boulder's hitbox.
		this.fixTrans = base.GetComponent<FixTransform>();
	}

	/// <summary>
	/// Unity's == treats destroyed objects as null, so the checks skip particle objects that are
	/// already gone.
	/// </summary>
	private void OnDestroy()
	{
		if (this.rayParticle != null)
		{
			UnityEngine.Object.Destroy(this.rayParticle.gameObject);
		}
		if (this.onHitParticle != null)
		{
			UnityEngine.Object.Destroy(this.onHitParticle.gameObject);
		}
		for (int i = 0; i < 10; i++)
		{
			if (this.onSpawnParticle[i] != null)
			{
				UnityEngine.Object.Destroy(this.onSpawnParticle[i].gameObject);
			}
		}
		this.onSpawnParticle = null;
	}

	/// <summary>
	/// Picks whichever platform axis, up or right, lines up better with dir and steps to that side
	/// of the platform. The offset is twice radius plus half-extent plus Scale. Platforms smaller
	/// than 1/20 on both axes use world axes instead.
	/// </summary>
	public static Vec2 PlatformSpawnPos(Vec2 dir, Vec2 r, Vec2 u, Vec2 startPos, StickyRoundedRectangle srr)
	{
		DPhysicsRoundedRect rr = srr.rr;
		Vec2 extents = rr.CalcExtents();
		Fix sizeThreshold = Fix.One / 20;
		if (extents.x < sizeThreshold && extents.y < sizeThreshold)
		{
			r = Vec2.right;
			u = Vec2.up;
		}
		Fix upDot = Vec2.Dot(u, dir);
		Fix rightDot = Vec2.Dot(r, dir);
		Vec2 result;
		// Example: with u = up, r = right and dir = (0.6, 0.8), upDot 0.8 beats rightDot 0.6, so
		// the step is along +u. With radius 1, extents.y 2 and Scale 1 the result lies 8 units
		// above startPos.
		if (Fix.Abs(upDot) > Fix.Abs(rightDot))
		{
			Fix upSign = Fix.Sign(upDot);
			result = startPos + upSign * 2 * u * (rr.radius + extents.y + rr.Scale);
		}
		else
		{
			Fix rightSign = Fix.Sign(rightDot);
			result = startPos + rightSign * 2 * r * (rr.radius + extents.x + rr.Scale);
		}
		return result;
	}

	/// <summary>
	/// hasFired ends up true on every path. alreadyHitWater is false for the player's shot and true
	/// only for the recursive shot mirrored off the water.
	/// </summary>
	public void Shoot(Vec2 firepointFIX, Vec2 directionFIX, ref bool hasFired, int playerId, bool alreadyHitWater = false)
	{
		Vec2 rayStart = firepointFIX;
		Vec2 rayDir = directionFIX;
		AudioManager.Get().PlayWithRandomPitchVariation("fireRaygun", 0.2f);
		AudioManager.Get().PlayRandomWithPrefix("beamSparks", 0f);
		Debug.DrawRay(rayStart, (float)this.maxDistance * (Vector2)rayDir, new Color(255f, 255f, 0f));
		LayerMask layerMask = this.collisionMask;
		if (alreadyHitWater)
		{
			layerMask = this.collisionMaskNoWater;
		}
		// If the firepoint already lies inside a rounded rect, that counts as the hit and no ray
		// is cast.
		RaycastInformation raycastInformation = DetPhysics.Get().PointCheckAllRoundedRects(rayStart);
		// On a first shot the gun's own object stays inactive while the point check and the
		// raycast run, and is reactivated right after. The recursive shot leaves it active.
		if (!alreadyHitWater)
		{
			base.gameObject.SetActive(false);
		}
		if (!raycastInformation)
		{
			raycastInformation = DetPhysics.Get().RaycastToClosestTriple(rayStart, rayDir, this.maxDistance, layerMask, this.tripleRaycastRadius);
		}
		if (!alreadyHitWater)
		{
			base.gameObject.SetActive(true);
		}
		// Two cases are redirected onto the shooter: a first shot fired at or below water height,
		// or a mirrored shot that hits water again. The hit is rewritten as a Player-layer hit on
		// this object's physics parent, so ApplyDuplicationEffect clones the shooter. Because the
		// second case becomes a Player hit, the water branch below can only run on a first shot,
		// so recursion goes at most one level deep.
		if ((!alreadyHitWater && firepointFIX.y <= SceneBounds.WaterHeight) || (alreadyHitWater && raycastInformation.layer == LayerMask.NameToLayer("Water")))
		{
			this.rayParticle.Stop();
			GameObject waterRing = UnityEngine.Object.Instantiate<GameObject>(this.WaterRing);
			AudioManager.Get().Play("waterExplosion");
			// The ring keeps the prefab's y and z and takes only x from the hit. This must run
			// before nearPos is overwritten just below.
			waterRing.transform.position = new Vector3(this.WaterRing.transform.position.x + (float)raycastInformation.nearPos.x, this.WaterRing.transform.position.y, this.WaterRing.transform.position.z);
			raycastInformation.layer = LayerMask.NameToLayer("Player");
			raycastInformation.pp = base.GetComponent<DPhysicsBox>().GetPhysicsParent();
			raycastInformation.nearDist = this.f001;
			raycastInformation.farDist = this.f001;
			raycastInformation.nearPos = raycastInformation.pp.fixTrans.position;
			raycastInformation.farPos = raycastInformation.pp.fixTrans.position;
			// On a first shot the clone is then pushed straight up from the shooter's position,
			// not along the aim.
			if (!alreadyHitWater)
			{
				rayDir = Vec2.up;
				directionFIX = Vec2.up;
				rayStart = raycastInformation.nearPos;
				firepointFIX = raycastInformation.nearPos;
			}
		}
		// RaycastInformation converts to bool, and true means something was hit.
		if (raycastInformation)
		{
			PlayerHandler.Get().GetPlayer(playerId);
			// Hit on the water surface: draw the beam to the surface, then re-fire from there with
			// y mirrored, so (0.6, -0.8) becomes (0.6, 0.8). The recursive call sets hasFired, so
			// returning early here is fine.
			if (raycastInformation.layer == LayerMask.NameToLayer("Water"))
			{
				// reflected = true pre-simulates the beam particles so the two beam segments look
				// continuous.
				this.spawnRayCastEffect(rayStart, rayDir, (float)raycastInformation.nearDist, false, true);
				this.rayParticle.Stop();
				rayDir = new Vec2(rayDir.x, -rayDir.y);
				this.Shoot(raycastInformation.nearPos, rayDir, ref hasFired, playerId, true);
				Debug.DrawRay(raycastInformation.nearPos, rayDir * this.maxDistance, Color.magenta);
				GameObject reflectedWaterRing = UnityEngine.Object.Instantiate<GameObject>(this.WaterRing);
				AudioManager.Get().Play("waterExplosion");
				reflectedWaterRing.transform.position = new Vector3(this.WaterRing.transform.position.x + (float)raycastInformation.nearPos.x, this.WaterRing.transform.position.y, this.WaterRing.transform.position.z);
				return;
			}
			this.spawnRayCastEffect(rayStart, rayDir, (float)raycastInformation.nearDist, true, false);
			hasFired = true;
			Vec2 objPos = raycastInformation.pp.fixTrans.position;
			Vec2 hitPos = raycastInformation.nearPos;
			GameObject go = raycastInformation.pp.fixTrans.gameObject;
			Vec2 dir = rayDir;
			int layer = raycastInformation.layer;
			// The player's shot always asks for the full clone count.
			this.ApplyDuplicationEffect(raycastInformation, objPos, hitPos, go, dir, firepointFIX, layer, playerId, ref hasFired, false);
		}
		else
		{
			// Miss: the beam is drawn over the full maxDistance.
			this.spawnRayCastEffect(rayStart, rayDir, (float)this.maxDistance, false, false);
		}
		hasFired = true;
	}

	/// <summary>
	/// Chooses a branch by the hit object's layer name. Most branches create clones that are
	/// deleted after 1800 frames. forceSingleClone cuts every clone count to 1 and sets each
	/// clone's velocity to its StartVelocity turned by MulByNegI.
	/// </summary>
	public void ApplyDuplicationEffect(RaycastInformation hit, Vec2 objPos, Vec2 hitPos, GameObject obj, Vec2 dir, Vec2 firepointFIX, int layer, int playerId, ref bool hasFired, bool forceSingleClone = false)
	{
		// Projectiles give 4 clones on a fan of radius 7×Scale around the projectile. Each clone
		// moves outward from objPos at the original speed plus 10, so a projectile at speed 20
		// yields clones at speed 30.
		if (layer == LayerMask.NameToLayer("Projectile"))
		{
			BoplBody projectileBody = obj.GetComponent<BoplBody>();
			// A projectile with no BoplBody is not cloned.
			if (projectileBody == null)
			{
				Vec2.MulByI(dir);
				return;
			}
			else
			{
				Vec2.MulByI(Vec2.NormalizedSafe(projectileBody.velocity));
			}
			Fix fanRadius = 7 * projectileBody.Scale;
			Vec2 clonePos = hitPos;
			// With the prefab cleared here, DuplicateObject copies null into every clone, so the
			// clones carry no force arrow. The original gets its prefab back after the loop.
			ForceArrow forceArrowPrefab = projectileBody.ForceArrowPrefab;
			projectileBody.ForceArrowPrefab = null;
			int cloneCount = 4;
			if (forceSingleClone)
			{
				cloneCount = 1;
			}
			for (int i = 0; i < cloneCount; i++)
			{
				clonePos = this.FanOut(cloneCount, dir, objPos, fanRadius, this.f032, i);
				Vec2 cloneVelocity = projectileBody.velocity;
				cloneVelocity = Vec2.NormalizedSafe(clonePos - objPos) * (Vec2.Magnitude(cloneVelocity) + 10);
				// The loop index i also picks the spawn particle slot.
				BoplBody cloneBody = this.duplicateBoplBody(clonePos, obj, cloneVelocity, i, projectileBody.Scale);
				if (forceSingleClone)
				{
					cloneBody.velocity = Vec2.MulByNegI(cloneBody.StartVelocity) * 1;
				}
			}
			projectileBody.ForceArrowPrefab = forceArrowPrefab;
			return;
		}
		// Items and smoke take their clone count, spacing and layout from the Item component.
		// Spacing is scaled by the body's Scale, and perpDir is the movement direction turned a
		// quarter turn.
		if (layer == LayerMask.NameToLayer("item") || layer == LayerMask.NameToLayer("Smoke"))
		{
			BoplBody itemBody = obj.GetComponent<BoplBody>();
			Item item = obj.GetComponent<Item>();
			Vec2 perpDir = Vec2.MulByI(Vec2.NormalizedSafe(itemBody.velocity));
			Fix spacing = item.duplicate_spacing * itemBody.Scale;
			Vec2 clonePos = hitPos;
			ForceArrow forceArrowPrefab = itemBody.ForceArrowPrefab;
			itemBody.ForceArrowPrefab = null;
			int nrOfClonesWhenDuplicated = item.nrOfClonesWhenDuplicated;
			if (forceSingleClone)
			{
				nrOfClonesWhenDuplicated = 1;
			}
			for (int j = 0; j < nrOfClonesWhenDuplicated; j++)
			{
				Vec2 cloneVelocity = itemBody.velocity;
				if (item.duplicatePattern == DuplicatePattern.line)
				{
					// In a line pattern the offset grows with j and the side alternates. Because
					// clonePos accumulates, the clones land at +1s, −1s, +2s, −2s… times spacing s
					// along perpDir.
					Fix lineOffset = spacing * ((Fix)j + Fix.One);
					if (j % 2 == 0)
					{
						clonePos += perpDir * lineOffset;
					}
					else
					{
						clonePos -= perpDir * lineOffset;
					}
				}
				else if (item.duplicatePattern == DuplicatePattern.circle)
				{
					// Circle pattern: clone j sits at angle 2π(j+1)/n around the hit object. For n
					// = 4 the angles are π/2, π, 3π/2 and 2π.
					Fix circleFraction = (Fix)(j + 1) / nrOfClonesWhenDuplicated;
					Fix angle = Fix.PiTimes2 * circleFraction;
					clonePos = hit.pp.fixTrans.position + new Vec2(angle) * spacing;
				}
				else if (item.duplicatePattern == DuplicatePattern.randomCircle)
				{
					// Random-circle pattern: each clone sits one spacing from the hit object in a
					// random direction.
					Vec2 randomDir = Updater.RandomUnitVector();
					clonePos = hit.pp.fixTrans.position + randomDir * spacing;
				}
				else if (item.duplicatePattern == DuplicatePattern.fan)
				{
					// Only the fan pattern changes velocity, pointing it outward at the original
					// speed plus 10. The other patterns keep the original velocity.
					clonePos = this.FanOut(nrOfClonesWhenDuplicated, dir, objPos, spacing, item.duplicate_angle, j);
					cloneVelocity = Vec2.NormalizedSafe(clonePos - objPos) * (Vec2.Magnitude(cloneVelocity) + 10);
				}
				BoplBody cloneBody = this.duplicateBoplBody(clonePos, obj, cloneVelocity, j, itemBody.Scale);
				// Clones face the same way as the original.
				cloneBody.up = itemBody.up;
				Item cloneItem = cloneBody.GetComponent<Item>();
				Grenade grenade = cloneBody.GetComponent<Grenade>();
				// Grenade clones are re-armed: not thrown, able to hit their owner, and set to go
				// off on a staggered delay. With a detonationTime of 2 the first three clones
				// self-destruct after 1.9, 1.8 and 1.7.
				if (grenade != null)
				{
					grenade.Initialize(null);
					grenade.DelayedEnableHurtOwner(Fix.Zero);
					grenade.hasBeenThrown = false;
					grenade.DetonatesOnOwner = true;
					grenade.timedExplosion = false;
					grenade.selfDestructDelay = grenade.detonationTime - (Fix)(j + 1) * (Fix)0.1;
				}
				else if (cloneBody.GetComponent<Missile>() != null)
				{
					cloneBody.up = Vec2.NormalizedSafe(cloneVelocity);
				}
				if (cloneItem != null)
				{
					// Clones keep the original item's owner.
					cloneItem.OwnerId = item.OwnerId;
				}
				if (forceSingleClone)
				{
					cloneBody.velocity = Vec2.MulByNegI(cloneBody.StartVelocity) * 1;
				}
			}
			itemBody.ForceArrowPrefab = forceArrowPrefab;
			return;
		}
		// Black holes give one clone, placed two radii ahead along dir. The spawn particle is
		// scaled to 0.75 of the radius, and the clone has a 480-frame lifespan. It copies the mass
		// and is pushed along dir with force mass×6. forceSingleClone has no effect here.
		if (layer == LayerMask.NameToLayer("RigidBodyAffector"))
		{
			BlackHole blackHole = obj.GetComponent<BlackHole>();
			if (blackHole == null || blackHole.IsDestroyed)
			{
				return;
			}
			AudioManager.Get().Play("blackholeNoClap");
			Vec2 currPos = objPos + dir * blackHole.dCircle.radius * 2;
			BlackHole blackHoleClone = this.duplicateObjectWithEffect(currPos, obj, 0, blackHole.dCircle.radius * (Fix)0.75, 480).GetComponent<BlackHole>();
			blackHoleClone.SetMass(blackHole.GetMass());
			blackHoleClone.AddForce(blackHole.GetMass() * dir * 6);
			return;
		}
		else
		{
			// Weapons give 3 clones through FanOut with angle 1: one straight ahead and one at +1
			// and -1. They sit on a radius of 2×Scale and move outward at the original speed plus
			// 15.
			if (layer == LayerMask.NameToLayer("weapon"))
			{
				int cloneCount = 3;
				if (forceSingleClone)
				{
					cloneCount = 1;
				}
				for (int k = 0; k < cloneCount; k++)
				{
					BoplBody weaponBody = obj.GetComponent<BoplBody>();
					Fix fanRadius = 2 * weaponBody.Scale;
					Fix fanAngle = 1;
					Vec2 pos = this.FanOut(cloneCount, dir, objPos, fanRadius, fanAngle, k);
					Vec2 cloneVelocity = Vec2.NormalizedSafe(pos - objPos) * (Vec2.Magnitude(weaponBody.velocity) + 15);
					BoplBody cloneBody = this.duplicateBoplBody(pos, obj, cloneVelocity, k, hit.pp.fixTrans.Scale);
					DynamicAbilityPickup pickup = cloneBody.GetComponent<DynamicAbilityPickup>();
					// Cloned ability pickups are flagged initSelf, unless they are already
					// destroyed or already flagged.
					if (pickup != null && !pickup.IsDestroyed && !pickup.initSelf)
					{
						pickup.initSelf = true;
					}
					if (forceSingleClone)
					{
						cloneBody.velocity = Vec2.MulByNegI(cloneBody.StartVelocity) * 1;
					}
				}
				return;
			}
			if (layer == LayerMask.NameToLayer("wall"))
			{
				AudioManager.Get().PlayWithRandomPitchVariation("fireDuplicatorOnPlatform", 0.2f);
				StickyRoundedRectangle platform = obj.GetComponent<StickyRoundedRectangle>();
				this.SpawnWallEffect(hitPos, platform);
				// A live effect already on this platform is told to self-destruct before a new one
				// is made.
				if (platform.currentDuplicatePlatformEffect != null && !platform.currentDuplicatePlatformEffect.IsDestroyed)
				{
					platform.currentDuplicatePlatformEffect.SelfDestruct();
				}
				if (this.useOldPlatformBehaviour)
				{
					platform.GetComponent<ShakablePlatform>().AddShake(this.PlatformShakeDuration, this.platformShake, 30, null, null);
					Vec2 effectPos = hitPos;
					DPhysicsRoundedRect rr = platform.rr;
					Vec2 extents = rr.CalcExtents();
					Vec2 right = rr.right;
					Vec2 up = rr.up;
					if (extents.x < this.f005 && extents.y < this.f005)
					{
						right = Vec2.right;
						up = Vec2.up;
					}
					Fix upDot = Vec2.Dot(up, dir);
					Fix rightDot = Vec2.Dot(right, dir);
					// Same axis choice and offset rule as PlatformSpawnPos, measured from the
					// platform centre and using f005 as the tiny-platform threshold.
					if (Fix.Abs(upDot) > Fix.Abs(rightDot))
					{
						Fix upSign = Fix.Sign(upDot);
						effectPos = rr.position + upSign * 2 * up * (rr.radius + extents.y + rr.Scale);
					}
					else
					{
						Fix rightSign = Fix.Sign(rightDot);
						effectPos = rr.position + rightSign * 2 * right * (rr.radius + extents.x + rr.Scale);
					}
					Tools.Debug_DrawPos(effectPos, Color.red, 10f);
					DuplicatePlatformEffect duplicatePlatformEffect = FixTransform.InstantiateFixed<DuplicatePlatformEffect>(this.platformEffect, effectPos);
					// The spawner id is the hierarchy number of this object's GunTransform, or of
					// its Orb when there is no GunTransform.
					int spawnerId = -1;
					GunTransform gunTransform = base.GetComponent<GunTransform>();
					if (gunTransform != null)
					{
						spawnerId = gunTransform.HierarchyNumber;
					}
					else
					{
						spawnerId = base.GetComponent<Orb>().HierarchyNumber;
					}
					duplicatePlatformEffect.Initialize(platform, dir, this.PlatformShakeDuration, spawnerId);
				}
				else
				{
					// The boulder sprite wraps by platform type; for example type 5 with 3 sprites
					// picks sprite 2. The tint comes from the platform's sprite.
					Sprite sprite = this.boulderSprites.GetSprite((int)platform.platformType % this.boulderSprites.sprites.Count);
					Color color = platform.GetComponent<SpriteRenderer>().color;
					Vec2 boulderPos = hitPos;
					Vec2 surfaceNormal = platform.currentNormal(boulderPos);
					RoundedRect roundedRect = DetPhysics.Get().roundedRects.colliders[DetPhysics.Get().roundedRects.ColliderIndex(platform.rr.pp.instanceId)];
					Fix distNear = 1000000;
					Fix distFar = 2000000;
					// A second ray is cast at the platform alone, starting 100 units back along
					// the shot line. If it hits, the boulder spawns at that entry point with the
					// normal there. If not, hitPos and its normal are used.
					Vec2 start = firepointFIX - dir * 100;
					if (Raycast.RayCastRoundedRect(start, dir, roundedRect, out distNear, out distFar))
					{
						boulderPos = start + dir * distNear;
						surfaceNormal = platform.currentNormal(boulderPos);
					}
					Boulder boulder = FixTransform.InstantiateFixed<Boulder>(this.boulderPrefab, boulderPos);
					SpriteRenderer boulderRenderer = boulder.GetComponent<SpriteRenderer>();
					boulderRenderer.sprite = sprite;
					boulderRenderer.color = color;
					FixTransform boulderTransform = boulder.GetComponent<FixTransform>();
					StickyRoundedRectangle boulderPlatform = boulder.GetComponent<StickyRoundedRectangle>();
					boulderPlatform.pickupPlayerFrames = 3;
					boulderPlatform.platformType = platform.platformType;
					BoplBody boulderBody = boulder.GetComponent<BoplBody>();
					// The boulder is launched straight off the surface at boulderSpeed.
					boulderBody.velocity = surfaceNormal * this.boulderSpeed;
					boulder.hitbox.ManualInit();
					// The boulder hitbox takes the gun's own scale, not the platform's.
					boulder.hitbox.Scale = this.fixTrans.Scale;
					if (forceSingleClone)
					{
						boulderBody.velocity = Vec2.MulByNegI(boulderBody.StartVelocity) * 1;
					}
					DetPhysics.Get().AddObjectToDeleteList(boulderTransform, 1800);
				}
			}
			else if (layer == LayerMask.NameToLayer("LethalTerrain") || layer == LayerMask.NameToLayer("NonLethalTerrain"))
			{
				// Index -1 skips the particle inside duplicateBoplBody; slot 0 is played by hand
				// once the final position is known.
				BoplBody cloneBody = this.duplicateBoplBody(hitPos, obj, Vec2.zero, -1, hit.pp.fixTrans.Scale);
				RocketEngine rocketEngine = cloneBody.GetComponent<RocketEngine>();
				SpikeAttack spikeAttack = null;
				SimpleSparkNode simpleSparkNode = null;
				// edgeDistance is the distance along the platform edge, and sideSign flips the side. An engine
				// is moved 7 units with normal up, a spike 7 units with the normal flipped, and a
				// spark node 5 units. Any other terrain body, such as an explosion, is instead
				// thrown outward like a projectile.
				Fix edgeDistance = 7;
				Fix sideSign = Fix.One;
				if (rocketEngine == null)
				{
					spikeAttack = cloneBody.GetComponent<SpikeAttack>();
					edgeDistance = 7;
					sideSign = -Fix.One;
					if (spikeAttack == null)
					{
						simpleSparkNode = cloneBody.GetComponent<SimpleSparkNode>();
						edgeDistance = 5;
						sideSign = Fix.One;
						if (simpleSparkNode == null)
						{
							BoplBody hitBody = hit.pp.fixTrans.GetComponent<BoplBody>();
							hasFired = true;
							if (hitBody != null)
							{
								Explosion cloneExplosion = cloneBody.GetComponent<Explosion>();
								Explosion hitExplosion = hitBody.GetComponent<Explosion>();
								if (hitExplosion != null && !hitExplosion.IsDestroyed && cloneExplosion != null && !cloneExplosion.IsDestroyed)
								{
									cloneExplosion.PlayerOwnerId = hitExplosion.PlayerOwnerId;
								}
								// Explosion-like terrain is thrown 4×Scale ahead along dir at the
								// original speed plus 15, keeping its owning player.
								cloneBody.position = objPos + dir * 4 * hitBody.Scale;
								cloneBody.velocity = Vec2.NormalizedSafe(cloneBody.position - objPos) * (Vec2.Magnitude(hitBody.velocity) + 15);
								this.onSpawnParticle[0].transform.localScale = this.onSpawnParticlePrefab.transform.localScale * (float)hitBody.Scale;
								this.onSpawnParticle[0].transform.position = cloneBody.position;
								this.onSpawnParticle[0].Play();
							}
							return;
						}
					}
				}
				// Terrain attachments must be children of a StickyRoundedRectangle platform; the
				// clone copies the original's start scale and offset.
				StickyRoundedRectangle platform = obj.transform.parent.GetComponent<StickyRoundedRectangle>();
				FixTransform originalTransform = obj.GetComponent<FixTransform>();
				cloneBody.GetFixTransform().startScale = originalTransform.startScale;
				cloneBody.GetFixTransform().offset = originalTransform.offset;
				Fix scale = hit.pp.fixTrans.Scale;
				// loopDirection is the sign of the shot along the hit object's right axis, flipped
				// by sideSign, so the clone slides around the edge in the direction of the shot.
				Fix loopDirection = (Fix)Fix.Sign2(Vec2.Dot(hit.pp.fixTrans.right * sideSign, dir));
				Fix localPlatformPos = platform.LocalPlayerPosFromPos(hit.pp.fixTrans.position, Fix.Zero);
				Fix circumference = platform.Circumference();
				// Dividing by the circumference turns units into a fraction of the perimeter.
				// Adding 1000 before % 1 wraps negative shifts as well: a local position of 0.02
				// with a shift of -0.05 gives 999.97 % 1 = 0.97.
				Fix positionShift = edgeDistance * loopDirection / circumference;
				localPlatformPos = (localPlatformPos + positionShift + 1000) % Fix.One;
				Vec2 spawnPos = platform.PositionFromLocalPlayerPos(localPlatformPos, Fix.Zero);
				// Spikes face into the platform, because sideSign is -1 for them.
				cloneBody.up = sideSign * platform.currentNormal(spawnPos);
				cloneBody.transform.parent = platform.transform;
				Fix surfaceOffset = Fix.Zero;
				// Each attachment has its own height above the surface: 0.75 for spikes, f03 for
				// engines and 2.2 for spark nodes. The spawn particle is raised by the same
				// amount.
				if (spikeAttack != null)
				{
					surfaceOffset = (Fix)0.75;
					spikeAttack.Initialize(spawnPos, surfaceOffset, platform, scale, false, false);
				}
				else if (rocketEngine != null)
				{
					surfaceOffset = this.f03;
					rocketEngine.RocketEngineInit(platform, surfaceOffset, spawnPos, scale, playerId, false, false);
				}
				else if (simpleSparkNode != null)
				{
					surfaceOffset = (Fix)2.2;
					simpleSparkNode.Initialize(playerId, null, surfaceOffset, localPlatformPos, platform, scale, false);
				}
				this.onSpawnParticle[0].transform.localScale = this.onSpawnParticlePrefab.transform.localScale * (float)scale;
				this.onSpawnParticle[0].transform.position = spawnPos + cloneBody.up * surfaceOffset;
				this.onSpawnParticle[0].Play();
				return;
			}
			else if (layer == LayerMask.NameToLayer("Player"))
			{
				SlimeController targetSlime = obj.GetComponent<SlimeController>();
				AbilityMonoBehaviour ability = obj.GetComponent<AbilityMonoBehaviour>();
				// The original player's id is read before the ability branch, which can replace
				// targetSlime with the owning slime.
				int hitPlayerId = obj.GetComponent<IPlayerIdHolder>().GetPlayerId();
				if (ability != null)
				{
					targetSlime = ability.GetSlimeController();
					// A bounce ball is not cloned through the slime. A fresh bounceBallPrefab is
					// spawned 4×Scale ahead, moving outward at the original speed plus 15. It
					// keeps the original's material, is owned by the slime's player, and lasts
					// 1800 frames.
					if (obj.GetComponent<BounceBall>() != null)
					{
						BoplBody hitBody = hit.pp.fixTrans.GetComponent<BoplBody>();
						hasFired = true;
						if (hitBody != null)
						{
							BoplBody bounceBall = FixTransform.InstantiateFixed<BoplBody>(this.bounceBallPrefab, objPos, hit.pp.fixTrans.rotation);
							bounceBall.position = objPos + dir * 4 * hitBody.Scale;
							bounceBall.velocity = Vec2.NormalizedSafe(bounceBall.position - objPos) * (Vec2.Magnitude(hitBody.velocity) + 15);
							bounceBall.Scale = hitBody.Scale;
							DetPhysics.Get().AddObjectToDeleteList(bounceBall.GetFixTransform(), 1800);
							bounceBall.GetComponent<SpriteRenderer>().material = hitBody.GetComponent<SpriteRenderer>().material;
							bounceBall.GetComponent<Explosion>().PlayerOwnerId = targetSlime.GetPlayerId();
							this.onSpawnParticle[0].transform.localScale = this.onSpawnParticlePrefab.transform.localScale * (float)hitBody.Scale;
							this.onSpawnParticle[0].transform.position = bounceBall.position;
							this.onSpawnParticle[0].Play();
						}
						return;
					}
				}
				if (targetSlime == null)
				{
					hasFired = true;
					return;
				}
				// The active player collision is preferred, with a fallback to the default one.
				PlayerCollision playerCollision = targetSlime.GetActivePlayerCollision();
				if (playerCollision == null)
				{
					playerCollision = targetSlime.GetPlayerCollision();
				}
				Player player = PlayerHandler.Get().GetPlayer(hitPlayerId);
				SlimeController slimeController = playerCollision.SpawnAbilityLessClone(player, targetSlime, objPos);
				// Spawning can return null, and then no clone is made.
				if (slimeController == null)
				{
					hasFired = true;
					return;
				}
				slimeController.isAbilitylessClone = true;
				slimeController.ReSpawn(objPos);
				slimeController.Spawn();
				Vec2 normal = targetSlime.CurrentNormal();
				Vec2 pushDir;
				// When dir exactly equals the surface normal, it is used as is and Slerp is
				// skipped. Otherwise the pop direction is turned 30% (f03) toward the normal.
				if (dir == normal)
				{
					pushDir = dir;
				}
				else
				{
					pushDir = Vec2.Slerp(dir, normal, this.f03);
				}
				slimeController.PopIntoAir(pushDir);
				return;
			}
			else if (layer == LayerMask.NameToLayer("orb"))
			{
				Orb orb = obj.GetComponent<Orb>();
				if (orb != null)
				{
					orb.SetOrbType(Orb.OrbType.duplicator);
				}
			}
			// Any other layer has no effect.
			return;
		}
	}

	/// <summary>
	/// Turns direction by multiples of angle with complex multiplication and returns pos + turned
	/// direction × offset. For count 2 the turns are ±angle; for 3 they are 0, +angle and -angle;
	/// for 4 they are ±angle and ±3·angle. Any other count, including the 1 used by
	/// forceSingleClone, leaves every clone pointing straight along direction.
	/// </summary>
	private Vec2 FanOut(int cloneCount, Vec2 direction, Vec2 pos, Fix offset, Fix angle, int i)
	{
		Vec2 fanDir = direction;
		switch (cloneCount)
		{
		case 2:
			if (i == 0)
			{
				fanDir = Vec2.ComplexMul(direction, new Vec2(angle));
			}
			else if (i == 1)
			{
				fanDir = Vec2.ComplexMul(direction, new Vec2(-angle));
			}
			break;
		case 3:
			if (i == 1)
			{
				fanDir = Vec2.ComplexMul(direction, new Vec2(angle));
			}
			else if (i == 2)
			{
				fanDir = Vec2.ComplexMul(direction, new Vec2(-angle));
			}
			break;
		case 4:
			if (i == 0)
			{
				fanDir = Vec2.ComplexMul(direction, new Vec2(angle));
			}
			else if (i == 1)
			{
				fanDir = Vec2.ComplexMul(direction, new Vec2(-angle));
			}
			else if (i == 2)
			{
				fanDir = Vec2.ComplexMul(direction, new Vec2(angle * 3));
			}
			else if (i == 3)
			{
				fanDir = Vec2.ComplexMul(direction, new Vec2(-angle * 3));
			}
			break;
		}
		return pos + fanDir * offset;
	}

	/// <summary>
	/// Spawns a one-shot spark burst at pos that emits from the platform's sprite shape and lasts
	/// as long as the platform shake. The parent system and its first child get the same settings,
	/// so the prefab needs at least one child particle system.
	/// </summary>
	private void SpawnWallEffect(Vector3 pos, StickyRoundedRectangle srr)
	{
		SpriteRenderer spriteRenderer = srr.GetSpriteRenderer();
		ParticleSystem particleSystem = UnityEngine.Object.Instantiate<ParticleSystem>(this.wallSparkParticlePrefab, pos, Quaternion.identity);
		Vector2 sizeFactor = Vector2.one;
		bool isResizable = srr.CompareTag("ResizablePlatform");
		float aspectRatio = 1f;
		// For resizable platforms, start sizes are divided by the platform's local scale. The
		// aspect ratio is the width over the height of the extents plus the corner radius.
		if (isResizable)
		{
			sizeFactor = new Vector2(1f / srr.transform.localScale.x, 1f / srr.transform.localScale.y);
			Vec2 extents = srr.rr.CalcExtents();
			extents += new Vec2(srr.rr.radius, srr.rr.radius);
			aspectRatio = (float)extents.x / (float)extents.y;
		}
		ParticleSystem.ShapeModule shape = particleSystem.shape;
		shape.spriteRenderer = spriteRenderer;
		shape.shapeType = ParticleSystemShapeType.SpriteRenderer;
		ParticleSystem.MainModule main = particleSystem.main;
		main.duration = (float)this.PlatformShakeDuration;
		main.loop = false;
		ParticleSystem.MinMaxCurve startSize = main.startSizeX;
		main.startSizeX = startSize.constant * sizeFactor.x;
		startSize = main.startSizeY;
		main.startSizeY = startSize.constant * sizeFactor.y;
		if (isResizable)
		{
			Vector3 scale = shape.scale;
			// The shorter axis of the emission shape is squeezed. Extents (4, 1) give ratio 4, so
			// y is divided by 4; a ratio of 0.5 halves x.
			if (aspectRatio > 1f)
			{
				scale.y /= aspectRatio;
			}
			else
			{
				scale.x *= aspectRatio;
			}
			shape.scale = scale;
		}
		ParticleSystem childParticleSystem = particleSystem.transform.GetChild(0).GetComponent<ParticleSystem>();
		ParticleSystem.ShapeModule childShape = childParticleSystem.shape;
		childShape.spriteRenderer = spriteRenderer;
		childShape.shapeType = ParticleSystemShapeType.SpriteRenderer;
		ParticleSystem.MainModule childMain = childParticleSystem.main;
		childMain.duration = (float)this.PlatformShakeDuration;
		childMain.loop = false;
		startSize = childMain.startSizeX;
		childMain.startSizeX = startSize.constant * sizeFactor.x;
		startSize = childMain.startSizeY;
		childMain.startSizeY = startSize.constant * sizeFactor.y;
		if (isResizable)
		{
			Vector3 childScale = childShape.scale;
			if (aspectRatio > 1f)
			{
				childScale.y /= aspectRatio;
			}
			else
			{
				childScale.x *= aspectRatio;
			}
			childShape.scale = childScale;
		}
		particleSystem.Play();
	}

	/// <summary>
	/// Plays spawn particle slot index at pos when index is 0 or more, then clones original with a
	/// 1800-frame lifespan. The original must have a BoplBody.
	/// </summary>
	private BoplBody duplicateBoplBody(Vec2 pos, GameObject original, Vec2 velocity, int index, Fix scale)
	{
		if (index >= 0)
		{
			this.onSpawnParticle[index].transform.localScale = this.onSpawnParticlePrefab.transform.localScale * (float)scale;
			this.onSpawnParticle[index].transform.position = pos;
			this.onSpawnParticle[index].Play();
		}
		GameObject clone = ShootDuplicator.DuplicateObject(pos, original, 1800, false, -1);
		BoplBody cloneBody = clone.GetComponent<BoplBody>();
		DPhysicsCircle cloneCircle = clone.GetComponent<DPhysicsCircle>();
		DPhysicsBox cloneBox = clone.GetComponent<DPhysicsBox>();
		// The clone's collider size is set to the original's size divided by the original's Scale
		// before the clone's own Scale is assigned. An original radius of 2 at Scale 2 is stored
		// as 1. Circle colliders take priority over boxes.
		if (cloneCircle != null)
		{
			DPhysicsCircle originalCircle = original.GetComponent<DPhysicsCircle>();
			cloneCircle.radius = originalCircle.radius / originalCircle.Scale;
		}
		else if (cloneBox != null)
		{
			DPhysicsBox originalBox = original.GetComponent<DPhysicsBox>();
			Vec2 originalExtents = originalBox.CalcExtents();
			cloneBox.SetExtents(originalExtents / originalBox.Scale);
		}
		cloneBody.velocity = velocity;
		cloneBody.Scale = scale;
		cloneBody.rotation = original.GetComponent<BoplBody>().rotation;
		return cloneBody;
	}

	/// <summary>
	/// Plays the spawn particle and clones obj with a given lifespan. Unlike duplicateBoplBody, it
	/// leaves colliders, velocity and scale as they are.
	/// </summary>
	private GameObject duplicateObjectWithEffect(Vec2 pos, GameObject obj, int index, Fix scale, int lifespan = 1800)
	{
		this.onSpawnParticle[index].transform.localScale = this.onSpawnParticlePrefab.transform.localScale * (float)scale;
		this.onSpawnParticle[index].transform.position = pos;
		this.onSpawnParticle[index].Play();
		return ShootDuplicator.DuplicateObject(pos, obj, lifespan, false, -1);
	}

	/// <summary>
	/// Clones obj at pos and registers the clone for deletion. While the clone is made, the
	/// original's updatables carry hierarchy numbers 1..n in updater order. Their own numbers are
	/// saved in updatableIdBuffer and put back in the same order afterwards.
	/// </summary>
	public static GameObject DuplicateObject(Vec2 pos, GameObject obj, int lifespan = 1800, bool allowOnlyASingleCopyWithInifinteLifespan = false, int spawnerHierarchyNumber = -1)
	{
		MonoUpdatable[] updatables = obj.GetComponentsInChildren<MonoUpdatable>();
		Array.Sort<MonoUpdatable>(updatables, Updater.updateComparer);
		int counter = 1;
		foreach (MonoUpdatable updatable in updatables)
		{
			ShootDuplicator.updatableIdBuffer.Add(updatable.HierarchyNumber);
			updatable.HierarchyNumber = counter;
			counter++;
		}
		ForceArrow forceArrow = null;
		BoplBody sourceBody = obj.GetComponent<BoplBody>();
		if (sourceBody != null)
		{
			forceArrow = sourceBody.ForceArrowPrefab;
			// The force arrow prefab is removed from the source during instantiation, then set
			// again on both the source and the clone.
			sourceBody.ForceArrowPrefab = null;
		}
		GameObject clone = FixTransform.InstantiateFixed(obj, pos);
		if (sourceBody != null)
		{
			sourceBody.ForceArrowPrefab = forceArrow;
			clone.GetComponent<BoplBody>().ForceArrowPrefab = forceArrow;
		}
		Vector3 startScale = obj.GetComponent<FixTransform>().startScale;
		FixTransform cloneTransform = clone.GetComponent<FixTransform>();
		cloneTransform.startScale = startScale;
		if (cloneTransform != null)
		{
			// Either the clone stays until the same spawner id calls again, or it is deleted after
			// lifespan frames.
			if (allowOnlyASingleCopyWithInifinteLifespan)
			{
				DetPhysics.Get().AddObjectToDeleteList_lifespanUntilCalledAgain(cloneTransform, spawnerHierarchyNumber);
			}
			else
			{
				DetPhysics.Get().AddObjectToDeleteList(cloneTransform, lifespan);
			}
		}
		counter = 0;
		foreach (MonoUpdatable updatable in updatables)
		{
			updatable.HierarchyNumber = ShootDuplicator.updatableIdBuffer[counter];
			counter++;
		}
		// The buffer is static and shared, and is emptied before returning so the next call starts
		// clean.
		ShootDuplicator.updatableIdBuffer.Clear();
		return clone;
	}

	private static List<int> updatableIdBuffer = new List<int>(32);

	/// <summary>
	/// Lays the beam particle along the segment from start to start + dir·dist, centred at the
	/// midpoint. The burst count is half the distance but never below 2. Example: dist 20 with
	/// offset 1.5 gives radius 10.75, centre start + 10·dir and a burst of 10.
	/// </summary>
	public void spawnRayCastEffect(Vector2 start, Vector2 dir, float dist, bool didHit, bool reflected = false)
	{
		ParticleSystem.ShapeModule shape = this.rayParticle.shape;
		ParticleSystem.EmissionModule emission = this.rayParticle.emission;
		// Burst is a struct copy, so the edited value has to be written back with SetBurst.
		ParticleSystem.Burst burst = emission.GetBurst(0);
		shape.radius = (dist + this.trailEffectOffset) * 0.5f;
		this.rayParticle.transform.position = start + dir * dist * 0.5f;
		this.rayParticle.transform.right = dir;
		burst.count = Mathf.Max(dist * 0.5f, 2f);
		emission.SetBurst(0, burst);
		// The hit particle plays at the ray's end, whether or not anything was hit.
		this.onHitParticle.transform.position = start + dir * dist;
		if (reflected)
		{
			// A reflected beam is advanced 0.11 seconds before playing.
			this.rayParticle.Simulate(0.11f);
		}
		this.rayParticle.Play();
		this.onHitParticle.Play();
	}
}
