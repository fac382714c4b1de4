using System;
using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;

public class ShootDuplicator : MonoBehaviour, IGun
{
	private Fix maxDistance = (Fix)100L;
	public Fix tripleRaycastRadius;
	public LayerMask collisionMask;
	public LayerMask collisionMaskNoWater;
	public float raycastEffectSpacing;
	public Fix f005 = (Fix)0.05;
	public Fix f032 = (Fix)0.32;
	public Fix f001 = (Fix)0.01;
	public Fix f03 = (Fix)0.3;
	public Fix f022 = (Fix)0.22;
	public GameObject WaterExplosion;
	public GameObject WaterRing;
	private ParticleSystem rayParticle;
	private ParticleSystem onHitParticle;
	private const int MaxSpawnParticles = 10;
	private ParticleSystem[] onSpawnParticle;
	public ParticleSystem RaycastParticlePrefab;
	public ParticleSystem OnHitParticlePrefab;
	public ParticleSystem onSpawnParticlePrefab;
	public BoplBody bounceBallPrefab;
	private float spawnInParticleScaleX;
	private float spawnInParticleScaleY;
	private float spawnInParticleRadius;
	private FixTransform fixTrans;
	public bool useOldPlatformBehaviour;
	public Boulder boulderPrefab;
	public NamedSpriteList boulderSprites;
	public Fix boulderSpeed;
	public ParticleSystem wallSparkParticlePrefab;
	public Fix PlatformShakeDuration;
	public Fix platformShake;
	public DuplicatePlatformEffect platformEffect;
	public float trailEffectOffset = 1.5f;
	public const int lifespanFrames = 1800;

	/// <summary>
	/// Makes scene-level particle systems owned by this gun: one ray, one hit effect and a pool of
	/// 10 spawn effects indexed by clone number. OnDestroy destroys them.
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
		this.fixTrans = base.GetComponent<FixTransform>();
	}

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
	/// Same side-selection as the old platform branch, except the near-zero-size threshold here is
	/// 1/20 instead of f005.
	/// </summary>
	public static Vec2 PlatformSpawnPos(Vec2 dir, Vec2 r, Vec2 u, Vec2 startPos, StickyRoundedRectangle srr)
	{
		DPhysicsRoundedRect rr = srr.rr;
		Vec2 vec = rr.CalcExtents();
		Fix fix = Fix.One / 20;
		if (vec.x < fix && vec.y < fix)
		{
			r = Vec2.right;
			u = Vec2.up;
		}
		Fix lhs = Vec2.Dot(u, dir);
		Fix rhs = Vec2.Dot(r, dir);
		Vec2 result;
		if (Fix.Abs(lhs) > Fix.Abs(rhs))
		{
			Fix lhs2 = Fix.Sign(lhs);
			result = startPos + lhs2 * 2 * u * (rr.radius + vec.y + rr.Scale);
		}
		else
		{
			Fix lhs3 = Fix.Sign(rhs);
			result = startPos + lhs3 * 2 * r * (rr.radius + vec.x + rr.Scale);
		}
		return result;
	}

	public void Shoot(Vec2 firepointFIX, Vec2 directionFIX, ref bool hasFired, int playerId, bool alreadyHitWater = false)
	{
		Vec2 vec = firepointFIX;
		Vec2 vec2 = directionFIX;
		AudioManager.Get().PlayWithRandomPitchVariation("fireRaygun", 0.2f);
		AudioManager.Get().PlayRandomWithPrefix("beamSparks", 0f);
		Debug.DrawRay(vec, (float)this.maxDistance * (Vector2)vec2, new Color(255f, 255f, 0f));
		LayerMask layerMask = this.collisionMask;
		if (alreadyHitWater)
		{
			layerMask = this.collisionMaskNoWater;
		}
		// A point check runs first, so a firepoint already inside a rounded rect counts as a hit
		// at the muzzle. The beam raycast only runs when that check finds nothing.
		RaycastInformation raycastInformation = DetPhysics.Get().PointCheckAllRoundedRects(vec);
		// The shooter's own GameObject is switched off for the queries so the beam cannot hit it.
		// A reflected call leaves it active, because the outer call has already restored it.
		if (!alreadyHitWater)
		{
			base.gameObject.SetActive(false);
		}
		if (!raycastInformation)
		{
			raycastInformation = DetPhysics.Get().RaycastToClosestTriple(vec, vec2, this.maxDistance, layerMask, this.tripleRaycastRadius);
		}
		if (!alreadyHitWater)
		{
			base.gameObject.SetActive(true);
		}
		// If the shot starts at or below the water line, or if a reflected shot reaches water
		// again, the hit is replaced by a point hit on this object's own physics parent on the
		// Player layer. A first-time underwater shot is also turned straight up from that point.
		if ((!alreadyHitWater && firepointFIX.y <= SceneBounds.WaterHeight) || (alreadyHitWater && raycastInformation.layer == LayerMask.NameToLayer("Water")))
		{
			this.rayParticle.Stop();
			GameObject waterRing = UnityEngine.Object.Instantiate<GameObject>(this.WaterRing);
			AudioManager.Get().Play("waterExplosion");
			waterRing.transform.position = new Vector3(this.WaterRing.transform.position.x + (float)raycastInformation.nearPos.x, this.WaterRing.transform.position.y, this.WaterRing.transform.position.z);
			raycastInformation.layer = LayerMask.NameToLayer("Player");
			raycastInformation.pp = base.GetComponent<DPhysicsBox>().GetPhysicsParent();
			raycastInformation.nearDist = this.f001;
			raycastInformation.farDist = this.f001;
			raycastInformation.nearPos = raycastInformation.pp.fixTrans.position;
			raycastInformation.farPos = raycastInformation.pp.fixTrans.position;
			if (!alreadyHitWater)
			{
				vec2 = Vec2.up;
				directionFIX = Vec2.up;
				vec = raycastInformation.nearPos;
				firepointFIX = raycastInformation.nearPos;
			}
		}
		if (raycastInformation)
		{
			PlayerHandler.Get().GetPlayer(playerId);
			// On water the beam mirrors its y direction and fires once more from the hit point.
			// alreadyHitWater makes that second shot use collisionMaskNoWater, so it can reflect
			// only once.
			if (raycastInformation.layer == LayerMask.NameToLayer("Water"))
			{
				this.spawnRayCastEffect(vec, vec2, (float)raycastInformation.nearDist, false, true);
				this.rayParticle.Stop();
				vec2 = new Vec2(vec2.x, -vec2.y);
				this.Shoot(raycastInformation.nearPos, vec2, ref hasFired, playerId, true);
				Debug.DrawRay(raycastInformation.nearPos, vec2 * this.maxDistance, Color.magenta);
				GameObject reflectedWaterRing = UnityEngine.Object.Instantiate<GameObject>(this.WaterRing);
				AudioManager.Get().Play("waterExplosion");
				reflectedWaterRing.transform.position = new Vector3(this.WaterRing.transform.position.x + (float)raycastInformation.nearPos.x, this.WaterRing.transform.position.y, this.WaterRing.transform.position.z);
				return;
			}
			this.spawnRayCastEffect(vec, vec2, (float)raycastInformation.nearDist, true, false);
			hasFired = true;
			Vec2 objPos = raycastInformation.pp.fixTrans.position;
			Vec2 hitPos = raycastInformation.nearPos;
			GameObject go = raycastInformation.pp.fixTrans.gameObject;
			Vec2 dir = vec2;
			int layer = raycastInformation.layer;
			this.ApplyDuplicationEffect(raycastInformation, objPos, hitPos, go, dir, firepointFIX, layer, playerId, ref hasFired, false);
		}
		else
		{
			this.spawnRayCastEffect(vec, vec2, (float)this.maxDistance, false, false);
		}
		// hasFired is set on every path that reaches the end of Shoot, hit or miss. The water
		// reflection returns early, after the recursive call has already set it.
		hasFired = true;
	}

	/// <summary>
	/// Clones whatever the beam hit, chosen by its physics layer. forceSingleClone limits every
	/// multi-clone case to one copy and sends each copy off at the negated-i rotation of its
	/// StartVelocity.
	/// </summary>
	public void ApplyDuplicationEffect(RaycastInformation hit, Vec2 objPos, Vec2 hitPos, GameObject obj, Vec2 dir, Vec2 firepointFIX, int layer, int playerId, ref bool hasFired, bool forceSingleClone = false)
	{
		if (layer == LayerMask.NameToLayer("Projectile"))
		{
			BoplBody component = obj.GetComponent<BoplBody>();
			if (component == null)
			{
				Vec2.MulByI(dir);
				return;
			}
			else
			{
				Vec2.MulByI(Vec2.NormalizedSafe(component.velocity));
			}
			// Fan radius is 7 × the projectile's scale. A scale-1 bullet therefore gets four
			// clones 7 units from its centre, at ±f032 and ±3×f032 turns from dir.
			Fix fix = 7 * component.Scale;
			Vec2 vec = hitPos;
			// ForceArrowPrefab is detached for the whole loop and restored after it.
			// DuplicateObject also saves and restores it on each clone.
			ForceArrow forceArrowPrefab = component.ForceArrowPrefab;
			component.ForceArrowPrefab = null;
			int num = 4;
			if (forceSingleClone)
			{
				num = 1;
			}
			for (int i = 0; i < num; i++)
			{
				vec = this.FanOut(num, dir, objPos, fix, this.f032, i);
				Vec2 vec2 = component.velocity;
				// Each clone leaves outward from the original's centre toward its own spawn point,
				// 10 units/s faster than the original.
				vec2 = Vec2.NormalizedSafe(vec - objPos) * (Vec2.Magnitude(vec2) + 10);
				BoplBody boplBody = this.duplicateBoplBody(vec, obj, vec2, i, component.Scale);
				if (forceSingleClone)
				{
					boplBody.velocity = Vec2.MulByNegI(boplBody.StartVelocity) * 1;
				}
			}
			component.ForceArrowPrefab = forceArrowPrefab;
			return;
		}
		if (layer == LayerMask.NameToLayer("item") || layer == LayerMask.NameToLayer("Smoke"))
		{
			BoplBody component2 = obj.GetComponent<BoplBody>();
			Item component3 = obj.GetComponent<Item>();
			Vec2 dir2 = Vec2.MulByI(Vec2.NormalizedSafe(component2.velocity));
			Fix fix2 = component3.duplicate_spacing * component2.Scale;
			Vec2 vec3 = hitPos;
			ForceArrow forceArrowPrefab2 = component2.ForceArrowPrefab;
			component2.ForceArrowPrefab = null;
			int nrOfClonesWhenDuplicated = component3.nrOfClonesWhenDuplicated;
			if (forceSingleClone)
			{
				nrOfClonesWhenDuplicated = 1;
			}
			for (int j = 0; j < nrOfClonesWhenDuplicated; j++)
			{
				Vec2 vec4 = component2.velocity;
				if (component3.duplicatePattern == DuplicatePattern.line)
				{
					// In a line pattern the offset grows with j and the side alternates. Because
					// vec3 accumulates, the clones land at +1s, −1s, +2s, −2s… times spacing s
					// along dir2.
					Fix lhs = fix2 * ((Fix)j + Fix.One);
					if (j % 2 == 0)
					{
						vec3 += dir2 * lhs;
					}
					else
					{
						vec3 -= dir2 * lhs;
					}
				}
				else if (component3.duplicatePattern == DuplicatePattern.circle)
				{
					// Evenly spaced around the hit object. For example, 4 clones sit at 90°, 180°,
					// 270° and 360° around it.
					Fix rhs = (Fix)(j + 1) / nrOfClonesWhenDuplicated;
					Fix lhs2 = Fix.PiTimes2 * rhs;
					vec3 = hit.pp.fixTrans.position + new Vec2(lhs2) * fix2;
				}
				else if (component3.duplicatePattern == DuplicatePattern.randomCircle)
				{
					Vec2 rhs2 = Updater.RandomUnitVector();
					vec3 = hit.pp.fixTrans.position + rhs2 * fix2;
				}
				else if (component3.duplicatePattern == DuplicatePattern.fan)
				{
					vec3 = this.FanOut(nrOfClonesWhenDuplicated, dir, objPos, fix2, component3.duplicate_angle, j);
					vec4 = Vec2.NormalizedSafe(vec3 - objPos) * (Vec2.Magnitude(vec4) + 10);
				}
				BoplBody boplBody2 = this.duplicateBoplBody(vec3, obj, vec4, j, component2.Scale);
				boplBody2.up = component2.up;
				Item component4 = boplBody2.GetComponent<Item>();
				Grenade component5 = boplBody2.GetComponent<Grenade>();
				if (component5 != null)
				{
					component5.Initialize(null);
					component5.DelayedEnableHurtOwner(Fix.Zero);
					component5.hasBeenThrown = false;
					component5.DetonatesOnOwner = true;
					component5.timedExplosion = false;
					// Clone grenades go off in sequence, each 0.1 s before the base
					// detonationTime, with j=0 at 0.1 s less. With many clones this value can drop
					// to zero or below.
					component5.selfDestructDelay = component5.detonationTime - (Fix)(j + 1) * (Fix)0.1;
				}
				else if (boplBody2.GetComponent<Missile>() != null)
				{
					boplBody2.up = Vec2.NormalizedSafe(vec4);
				}
				if (component4 != null)
				{
					component4.OwnerId = component3.OwnerId;
				}
				if (forceSingleClone)
				{
					boplBody2.velocity = Vec2.MulByNegI(boplBody2.StartVelocity) * 1;
				}
			}
			component2.ForceArrowPrefab = forceArrowPrefab2;
			return;
		}
		if (layer == LayerMask.NameToLayer("RigidBodyAffector"))
		{
			BlackHole component6 = obj.GetComponent<BlackHole>();
			if (component6 == null || component6.IsDestroyed)
			{
				return;
			}
			AudioManager.Get().Play("blackholeNoClap");
			// The black-hole copy spawns two radii ahead along dir at 0.75 of the original radius.
			// It is deleted after 480 frames instead of the default 1800, takes the original's
			// mass and gets a push along dir.
			Vec2 currPos = objPos + dir * component6.dCircle.radius * 2;
			BlackHole component7 = this.duplicateObjectWithEffect(currPos, obj, 0, component6.dCircle.radius * (Fix)0.75, 480).GetComponent<BlackHole>();
			component7.SetMass(component6.GetMass());
			component7.AddForce(component6.GetMass() * dir * 6);
			return;
		}
		else
		{
			if (layer == LayerMask.NameToLayer("weapon"))
			{
				// Weapons fan into 3 copies 2 × scale apart. The middle one goes straight along
				// dir, and the other two are turned by new Vec2(1).
				int num2 = 3;
				if (forceSingleClone)
				{
					num2 = 1;
				}
				for (int k = 0; k < num2; k++)
				{
					BoplBody component8 = obj.GetComponent<BoplBody>();
					Fix lhs3 = 2 * component8.Scale;
					Fix rhs3 = 1;
					Vec2 pos = this.FanOut(num2, dir, objPos, lhs3, rhs3, k);
					Vec2 vec5 = Vec2.NormalizedSafe(pos - objPos) * (Vec2.Magnitude(component8.velocity) + 15);
					BoplBody boplBody3 = this.duplicateBoplBody(pos, obj, vec5, k, hit.pp.fixTrans.Scale);
					DynamicAbilityPickup component9 = boplBody3.GetComponent<DynamicAbilityPickup>();
					if (component9 != null && !component9.IsDestroyed && !component9.initSelf)
					{
						component9.initSelf = true;
					}
					if (forceSingleClone)
					{
						boplBody3.velocity = Vec2.MulByNegI(boplBody3.StartVelocity) * 1;
					}
				}
				return;
			}
			if (layer == LayerMask.NameToLayer("wall"))
			{
				AudioManager.Get().PlayWithRandomPitchVariation("fireDuplicatorOnPlatform", 0.2f);
				StickyRoundedRectangle component10 = obj.GetComponent<StickyRoundedRectangle>();
				this.SpawnWallEffect(hitPos, component10);
				// Any effect still running from an earlier duplicator hit on this platform is
				// ended, so a platform has at most one active effect.
				if (component10.currentDuplicatePlatformEffect != null && !component10.currentDuplicatePlatformEffect.IsDestroyed)
				{
					component10.currentDuplicatePlatformEffect.SelfDestruct();
				}
				// The old behaviour shakes the platform and places a DuplicatePlatformEffect one
				// platform-width off the side whose axis lines up best with dir. The same rule is
				// in PlatformSpawnPos.
				if (this.useOldPlatformBehaviour)
				{
					component10.GetComponent<ShakablePlatform>().AddShake(this.PlatformShakeDuration, this.platformShake, 30, null, null);
					Vec2 vec6 = hitPos;
					DPhysicsRoundedRect rr = component10.rr;
					Vec2 vec7 = rr.CalcExtents();
					Vec2 right = rr.right;
					Vec2 up = rr.up;
					if (vec7.x < this.f005 && vec7.y < this.f005)
					{
						right = Vec2.right;
						up = Vec2.up;
					}
					Fix lhs4 = Vec2.Dot(up, dir);
					Fix rhs4 = Vec2.Dot(right, dir);
					if (Fix.Abs(lhs4) > Fix.Abs(rhs4))
					{
						Fix lhs5 = Fix.Sign(lhs4);
						vec6 = rr.position + lhs5 * 2 * up * (rr.radius + vec7.y + rr.Scale);
					}
					else
					{
						Fix lhs6 = Fix.Sign(rhs4);
						vec6 = rr.position + lhs6 * 2 * right * (rr.radius + vec7.x + rr.Scale);
					}
					Tools.Debug_DrawPos(vec6, Color.red, 10f);
					DuplicatePlatformEffect duplicatePlatformEffect = FixTransform.InstantiateFixed<DuplicatePlatformEffect>(this.platformEffect, vec6);
					// The spawner id comes from the GunTransform, or from the Orb when there is no
					// GunTransform.
					int spawnerId = -1;
					GunTransform component11 = base.GetComponent<GunTransform>();
					if (component11 != null)
					{
						spawnerId = component11.HierarchyNumber;
					}
					else
					{
						spawnerId = base.GetComponent<Orb>().HierarchyNumber;
					}
					duplicatePlatformEffect.Initialize(component10, dir, this.PlatformShakeDuration, spawnerId);
				}
				else
				{
					// Boulders take a sprite chosen by platform type, wrapped around the sprite
					// count, and the platform's tint.
					Sprite sprite = this.boulderSprites.GetSprite((int)component10.platformType % this.boulderSprites.sprites.Count);
					Color color = component10.GetComponent<SpriteRenderer>().color;
					Vec2 vec8 = hitPos;
					Vec2 rhs5 = component10.currentNormal(vec8);
					RoundedRect roundedRect = DetPhysics.Get().roundedRects.colliders[DetPhysics.Get().roundedRects.ColliderIndex(component10.rr.pp.instanceId)];
					Fix fix3 = 1000000;
					Fix value = 2000000;
					// The ray is re-cast from 100 units behind the firepoint so the boulder starts
					// on the platform's front surface and moves off along that point's normal. If
					// this cast misses, the beam hit point and its normal are used.
					Vec2 start = firepointFIX - dir * 100;
					if (Raycast.RayCastRoundedRect(start, dir, roundedRect, out fix3, out value))
					{
						vec8 = start + dir * fix3;
						rhs5 = component10.currentNormal(vec8);
					}
					Boulder boulder = FixTransform.InstantiateFixed<Boulder>(this.boulderPrefab, vec8);
					SpriteRenderer component12 = boulder.GetComponent<SpriteRenderer>();
					component12.sprite = sprite;
					component12.color = color;
					FixTransform component13 = boulder.GetComponent<FixTransform>();
					StickyRoundedRectangle component14 = boulder.GetComponent<StickyRoundedRectangle>();
					component14.pickupPlayerFrames = 3;
					component14.platformType = component10.platformType;
					BoplBody component15 = boulder.GetComponent<BoplBody>();
					component15.velocity = rhs5 * this.boulderSpeed;
					boulder.hitbox.ManualInit();
					boulder.hitbox.Scale = this.fixTrans.Scale;
					if (forceSingleClone)
					{
						component15.velocity = Vec2.MulByNegI(component15.StartVelocity) * 1;
					}
					// A boulder is deleted after the same 1800 frames as lifespanFrames.
					DetPhysics.Get().AddObjectToDeleteList(component13, 1800);
				}
			}
			else if (layer == LayerMask.NameToLayer("LethalTerrain") || layer == LayerMask.NameToLayer("NonLethalTerrain"))
			{
				BoplBody boplBody4 = this.duplicateBoplBody(hitPos, obj, Vec2.zero, -1, hit.pp.fixTrans.Scale);
				RocketEngine component16 = boplBody4.GetComponent<RocketEngine>();
				SpikeAttack spikeAttack = null;
				SimpleSparkNode simpleSparkNode = null;
				// fix4 is the distance along the platform edge, and fix5 flips the side. An engine
				// is moved 7 units with normal up, a spike 7 units with the normal flipped, and a
				// spark node 5 units. Any other terrain body, such as an explosion, is instead
				// thrown outward like a projectile.
				Fix fix4 = 7;
				Fix fix5 = Fix.One;
				if (component16 == null)
				{
					spikeAttack = boplBody4.GetComponent<SpikeAttack>();
					fix4 = 7;
					fix5 = -Fix.One;
					if (spikeAttack == null)
					{
						simpleSparkNode = boplBody4.GetComponent<SimpleSparkNode>();
						fix4 = 5;
						fix5 = Fix.One;
						if (simpleSparkNode == null)
						{
							BoplBody component17 = hit.pp.fixTrans.GetComponent<BoplBody>();
							hasFired = true;
							if (component17 != null)
							{
								Explosion component18 = boplBody4.GetComponent<Explosion>();
								Explosion component19 = component17.GetComponent<Explosion>();
								if (component19 != null && !component19.IsDestroyed && component18 != null && !component18.IsDestroyed)
								{
									component18.PlayerOwnerId = component19.PlayerOwnerId;
								}
								boplBody4.position = objPos + dir * 4 * component17.Scale;
								boplBody4.velocity = Vec2.NormalizedSafe(boplBody4.position - objPos) * (Vec2.Magnitude(component17.velocity) + 15);
								this.onSpawnParticle[0].transform.localScale = this.onSpawnParticlePrefab.transform.localScale * (float)component17.Scale;
								this.onSpawnParticle[0].transform.position = boplBody4.position;
								this.onSpawnParticle[0].Play();
							}
							return;
						}
					}
				}
				StickyRoundedRectangle component20 = obj.transform.parent.GetComponent<StickyRoundedRectangle>();
				FixTransform component21 = obj.GetComponent<FixTransform>();
				boplBody4.GetFixTransform().startScale = component21.startScale;
				boplBody4.GetFixTransform().offset = component21.offset;
				Fix scale = hit.pp.fixTrans.Scale;
				// Sign2 of the right axis against dir chooses the direction around the platform.
				// The shift, 7 divided by the circumference, is a fraction of the loop.
				Fix lhs7 = (Fix)Fix.Sign2(Vec2.Dot(hit.pp.fixTrans.right * fix5, dir));
				Fix fix6 = component20.LocalPlayerPosFromPos(hit.pp.fixTrans.position, Fix.Zero);
				Fix fix7 = component20.Circumference();
				Fix fix8 = fix4 * lhs7 / fix7;
				// Adding 1000 before % One keeps the position in [0,1) even when the shift is
				// negative.
				fix6 = (fix6 + fix8 + 1000) % Fix.One;
				Vec2 vec9 = component20.PositionFromLocalPlayerPos(fix6, Fix.Zero);
				boplBody4.up = fix5 * component20.currentNormal(vec9);
				boplBody4.transform.parent = component20.transform;
				Fix fix9 = Fix.Zero;
				if (spikeAttack != null)
				{
					fix9 = (Fix)0.75;
					spikeAttack.Initialize(vec9, fix9, component20, scale, false, false);
				}
				else if (component16 != null)
				{
					fix9 = this.f03;
					component16.RocketEngineInit(component20, fix9, vec9, scale, playerId, false, false);
				}
				else if (simpleSparkNode != null)
				{
					fix9 = (Fix)2.2;
					simpleSparkNode.Initialize(playerId, null, fix9, fix6, component20, scale, false);
				}
				this.onSpawnParticle[0].transform.localScale = this.onSpawnParticlePrefab.transform.localScale * (float)scale;
				this.onSpawnParticle[0].transform.position = vec9 + boplBody4.up * fix9;
				this.onSpawnParticle[0].Play();
				return;
			}
			else if (layer == LayerMask.NameToLayer("Player"))
			{
				SlimeController component22 = obj.GetComponent<SlimeController>();
				AbilityMonoBehaviour component23 = obj.GetComponent<AbilityMonoBehaviour>();
				// The original player's id is read before the ability branch, which can replace
				// component22 with the owning slime.
				int playerId2 = obj.GetComponent<IPlayerIdHolder>().GetPlayerId();
				if (component23 != null)
				{
					component22 = component23.GetSlimeController();
					// A bounce-ball ability is copied as a fresh bounceBallPrefab that keeps the
					// ability's material and owner, and a player clone is not made.
					if (obj.GetComponent<BounceBall>() != null)
					{
						BoplBody component24 = hit.pp.fixTrans.GetComponent<BoplBody>();
						hasFired = true;
						if (component24 != null)
						{
							BoplBody boplBody5 = FixTransform.InstantiateFixed<BoplBody>(this.bounceBallPrefab, objPos, hit.pp.fixTrans.rotation);
							boplBody5.position = objPos + dir * 4 * component24.Scale;
							boplBody5.velocity = Vec2.NormalizedSafe(boplBody5.position - objPos) * (Vec2.Magnitude(component24.velocity) + 15);
							boplBody5.Scale = component24.Scale;
							DetPhysics.Get().AddObjectToDeleteList(boplBody5.GetFixTransform(), 1800);
							boplBody5.GetComponent<SpriteRenderer>().material = component24.GetComponent<SpriteRenderer>().material;
							boplBody5.GetComponent<Explosion>().PlayerOwnerId = component22.GetPlayerId();
							this.onSpawnParticle[0].transform.localScale = this.onSpawnParticlePrefab.transform.localScale * (float)component24.Scale;
							this.onSpawnParticle[0].transform.position = boplBody5.position;
							this.onSpawnParticle[0].Play();
						}
						return;
					}
				}
				if (component22 == null)
				{
					hasFired = true;
					return;
				}
				PlayerCollision playerCollision = component22.GetActivePlayerCollision();
				if (playerCollision == null)
				{
					playerCollision = component22.GetPlayerCollision();
				}
				Player player = PlayerHandler.Get().GetPlayer(playerId2);
				SlimeController slimeController = playerCollision.SpawnAbilityLessClone(player, component22, objPos);
				if (slimeController == null)
				{
					hasFired = true;
					return;
				}
				slimeController.isAbilitylessClone = true;
				slimeController.ReSpawn(objPos);
				slimeController.Spawn();
				Vec2 normal = component22.CurrentNormal();
				Vec2 pushDir;
				// When dir already equals the surface normal, the clone is launched straight along
				// it. Otherwise it is pushed along dir bent 0.3 of the way toward the normal.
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
				Orb component25 = obj.GetComponent<Orb>();
				if (component25 != null)
				{
					component25.SetOrbType(Orb.OrbType.duplicator);
				}
			}
			return;
		}
	}

	/// <summary>
	/// Returns pos moved by offset along a direction based on cloneCount and i. Counts other than 2
	/// to 4, and the middle index when there are 3, keep the unrotated direction.
	/// </summary>
	private Vec2 FanOut(int cloneCount, Vec2 direction, Vec2 pos, Fix offset, Fix angle, int i)
	{
		Vec2 lhs = direction;
		switch (cloneCount)
		{
		case 2:
			if (i == 0)
			{
				// new Vec2(angle) is multiplied as a complex number, so it turns direction by that
				// angle.
				lhs = Vec2.ComplexMul(direction, new Vec2(angle));
			}
			else if (i == 1)
			{
				lhs = Vec2.ComplexMul(direction, new Vec2(-angle));
			}
			break;
		case 3:
			if (i == 1)
			{
				lhs = Vec2.ComplexMul(direction, new Vec2(angle));
			}
			else if (i == 2)
			{
				lhs = Vec2.ComplexMul(direction, new Vec2(-angle));
			}
			break;
		case 4:
			if (i == 0)
			{
				lhs = Vec2.ComplexMul(direction, new Vec2(angle));
			}
			else if (i == 1)
			{
				lhs = Vec2.ComplexMul(direction, new Vec2(-angle));
			}
			else if (i == 2)
			{
				lhs = Vec2.ComplexMul(direction, new Vec2(angle * 3));
			}
			else if (i == 3)
			{
				lhs = Vec2.ComplexMul(direction, new Vec2(-angle * 3));
			}
			break;
		}
		return pos + lhs * offset;
	}

	private void SpawnWallEffect(Vector3 pos, StickyRoundedRectangle srr)
	{
		SpriteRenderer spriteRenderer = srr.GetSpriteRenderer();
		ParticleSystem particleSystem = UnityEngine.Object.Instantiate<ParticleSystem>(this.wallSparkParticlePrefab, pos, Quaternion.identity);
		Vector2 one = Vector2.one;
		bool flag = srr.CompareTag("ResizablePlatform");
		float num = 1f;
		if (flag)
		{
			// Resizable platforms have their local scale divided out, so sparks keep their size.
			// The emitter shape is squashed along its shorter side to match the platform's aspect
			// ratio.
			one = new Vector2(1f / srr.transform.localScale.x, 1f / srr.transform.localScale.y);
			Vec2 vec = srr.rr.CalcExtents();
			vec += new Vec2(srr.rr.radius, srr.rr.radius);
			num = (float)vec.x / (float)vec.y;
		}
		ParticleSystem.ShapeModule shape = particleSystem.shape;
		shape.spriteRenderer = spriteRenderer;
		shape.shapeType = ParticleSystemShapeType.SpriteRenderer;
		ParticleSystem.MainModule main = particleSystem.main;
		main.duration = (float)this.PlatformShakeDuration;
		main.loop = false;
		ParticleSystem.MinMaxCurve startSizeX = main.startSizeX;
		main.startSizeX = startSizeX.constant * one.x;
		startSizeX = main.startSizeY;
		main.startSizeY = startSizeX.constant * one.y;
		if (flag)
		{
			Vector3 scale = shape.scale;
			if (num > 1f)
			{
				scale.y /= num;
			}
			else
			{
				scale.x *= num;
			}
			shape.scale = scale;
		}
		// The first child system gets the same sprite shape, duration and size setup as the
		// parent.
		ParticleSystem particleSystem2 = particleSystem.transform.GetChild(0).GetComponent<ParticleSystem>();
		ParticleSystem.ShapeModule shape2 = particleSystem2.shape;
		shape2.spriteRenderer = spriteRenderer;
		shape2.shapeType = ParticleSystemShapeType.SpriteRenderer;
		ParticleSystem.MainModule main2 = particleSystem2.main;
		main2.duration = (float)this.PlatformShakeDuration;
		main2.loop = false;
		startSizeX = main2.startSizeX;
		main2.startSizeX = startSizeX.constant * one.x;
		startSizeX = main2.startSizeY;
		main2.startSizeY = startSizeX.constant * one.y;
		if (flag)
		{
			Vector3 scale2 = shape2.scale;
			if (num > 1f)
			{
				scale2.y /= num;
			}
			else
			{
				scale2.x *= num;
			}
			shape2.scale = scale2;
		}
		particleSystem.Play();
	}

	/// <summary>
	/// Clones through DuplicateObject and resets the collider size to the original's unscaled size,
	/// then applies the requested scale. index −1 means no spawn particle, and index must stay
	/// below 10, the size of the particle pool.
	/// </summary>
	private BoplBody duplicateBoplBody(Vec2 pos, GameObject original, Vec2 velocity, int index, Fix scale)
	{
		if (index >= 0)
		{
			this.onSpawnParticle[index].transform.localScale = this.onSpawnParticlePrefab.transform.localScale * (float)scale;
			this.onSpawnParticle[index].transform.position = pos;
			this.onSpawnParticle[index].Play();
		}
		GameObject gameObject = ShootDuplicator.DuplicateObject(pos, original, 1800, false, -1);
		BoplBody component = gameObject.GetComponent<BoplBody>();
		DPhysicsCircle component2 = gameObject.GetComponent<DPhysicsCircle>();
		DPhysicsBox component3 = gameObject.GetComponent<DPhysicsBox>();
		if (component2 != null)
		{
			DPhysicsCircle component4 = original.GetComponent<DPhysicsCircle>();
			component2.radius = component4.radius / component4.Scale;
		}
		else if (component3 != null)
		{
			DPhysicsBox component5 = original.GetComponent<DPhysicsBox>();
			Vec2 vec = component5.CalcExtents();
			component3.SetExtents(vec / component5.Scale);
		}
		component.velocity = velocity;
		component.Scale = scale;
		component.rotation = original.GetComponent<BoplBody>().rotation;
		return component;
	}

	private GameObject duplicateObjectWithEffect(Vec2 pos, GameObject obj, int index, Fix scale, int lifespan = 1800)
	{
		this.onSpawnParticle[index].transform.localScale = this.onSpawnParticlePrefab.transform.localScale * (float)scale;
		this.onSpawnParticle[index].transform.position = pos;
		this.onSpawnParticle[index].Play();
		return ShootDuplicator.DuplicateObject(pos, obj, lifespan, false, -1);
	}

	/// <summary>
	/// Clones obj at pos and schedules it for deletion after lifespan frames, or, with
	/// allowOnlyASingleCopyWithInifinteLifespan, keeps it until the same spawnerHierarchyNumber
	/// asks again. The source's updatable HierarchyNumbers are overwritten during the instantiate
	/// and restored afterwards.
	/// </summary>
	public static GameObject DuplicateObject(Vec2 pos, GameObject obj, int lifespan = 1800, bool allowOnlyASingleCopyWithInifinteLifespan = false, int spawnerHierarchyNumber = -1)
	{
		// Each updatable is renumbered 1, 2, 3… in Updater.updateComparer order before
		// instantiating, so the copy's components get the same sequence of numbers every time. The
		// previous numbers are parked in updatableIdBuffer.
		MonoUpdatable[] componentsInChildren = obj.GetComponentsInChildren<MonoUpdatable>();
		Array.Sort<MonoUpdatable>(componentsInChildren, Updater.updateComparer);
		int num = 1;
		foreach (MonoUpdatable monoUpdatable in componentsInChildren)
		{
			ShootDuplicator.updatableIdBuffer.Add(monoUpdatable.HierarchyNumber);
			monoUpdatable.HierarchyNumber = num;
			num++;
		}
		// ForceArrowPrefab is cleared on the source during the instantiate and put back on both
		// the source and the copy afterwards.
		ForceArrow forceArrow = null;
		BoplBody component = obj.GetComponent<BoplBody>();
		if (component != null)
		{
			forceArrow = component.ForceArrowPrefab;
			component.ForceArrowPrefab = null;
		}
		GameObject gameObject = FixTransform.InstantiateFixed(obj, pos);
		if (component != null)
		{
			component.ForceArrowPrefab = forceArrow;
			gameObject.GetComponent<BoplBody>().ForceArrowPrefab = forceArrow;
		}
		Vector3 startScale = obj.GetComponent<FixTransform>().startScale;
		FixTransform component2 = gameObject.GetComponent<FixTransform>();
		component2.startScale = startScale;
		if (component2 != null)
		{
			if (allowOnlyASingleCopyWithInifinteLifespan)
			{
				DetPhysics.Get().AddObjectToDeleteList_lifespanUntilCalledAgain(component2, spawnerHierarchyNumber);
			}
			else
			{
				DetPhysics.Get().AddObjectToDeleteList(component2, lifespan);
			}
		}
		// This restore has to run after InstantiateFixed. Otherwise the source keeps the temporary
		// 1..n numbers, and because updatableIdBuffer is shared and static, it must be cleared
		// before the next call.
		num = 0;
		foreach (MonoUpdatable monoUpdatable2 in componentsInChildren)
		{
			monoUpdatable2.HierarchyNumber = ShootDuplicator.updatableIdBuffer[num];
			num++;
		}
		ShootDuplicator.updatableIdBuffer.Clear();
		return gameObject;
	}

	/// <summary>
	/// Static scratch list shared by every ShootDuplicator. DuplicateObject fills it and empties it
	/// within one call, so that call must not be re-entered.
	/// </summary>
	private static List<int> updatableIdBuffer = new List<int>(32);

	public void spawnRayCastEffect(Vector2 start, Vector2 dir, float dist, bool didHit, bool reflected = false)
	{
		ParticleSystem.ShapeModule shape = this.rayParticle.shape;
		ParticleSystem.EmissionModule emission = this.rayParticle.emission;
		ParticleSystem.Burst burst = emission.GetBurst(0);
		// The beam shape is a segment centred halfway along the hit distance. It gets about one
		// burst particle per 2 units, with at least 2.
		shape.radius = (dist + this.trailEffectOffset) * 0.5f;
		this.rayParticle.transform.position = start + dir * dist * 0.5f;
		this.rayParticle.transform.right = dir;
		burst.count = Mathf.Max(dist * 0.5f, 2f);
		emission.SetBurst(0, burst);
		this.onHitParticle.transform.position = start + dir * dist;
		// A reflected beam is pre-simulated for 0.11 s so it appears already running.
		if (reflected)
		{
			this.rayParticle.Simulate(0.11f);
		}
		this.rayParticle.Play();
		this.onHitParticle.Play();
	}
}
