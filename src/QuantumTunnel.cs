using System;
using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;

public class QuantumTunnel : MonoUpdatable
{
	[HideInInspector]
	public GameObject Victim;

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
	/// Negative until DelayedInit sets it; UpdateSim only counts the delay when it is above zero.
	/// </summary>
	private Fix delay = -Fix.One;

	private Fix DelayTimePassed = Fix.Zero;

	private BoplBody victimBoplBody;

	private PlayerBody victimPlayerBody;

	private FixTransform victimFixTrans;

	private Fix delayedParameter2;

	private Material delayedParameter3;

	private bool isPlayer;

	private bool hasPlayedTeleport2;

	public ParticleSystem onPlayerHitParticlePrefab;

	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		this.spriteRen = base.GetComponent<SpriteRenderer>();
		this.fixTrans = base.GetComponent<FixTransform>();
	}

	/// <summary>
	/// Stores the arguments so UpdateSim can call Init once the delay has elapsed; a delay of zero
	/// or less means Init is never called from here.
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

	/// <summary>
	/// Hides the victim and takes over its visuals. If the victim's FixTransform is already
	/// destroyed, this effect destroys itself instead.
	/// </summary>
	public void Init(GameObject victim, Fix lifeSpan, Material onDisappearResizableWallMaterial = null, bool isPlayer = false)
	{
		this.isPlayer = isPlayer;
		this.victimBoplBody = victim.GetComponent<BoplBody>();
		this.victimPlayerBody = victim.GetComponent<PlayerBody>();
		this.victimFixTrans = victim.GetComponent<FixTransform>();
		bool flag = this.victimFixTrans.IsDestroyed;
		if (flag)
		{
			Updater.DestroyFix(this);
		}
		else
		{
			bool flag2 = this.victimBoplBody != null;
			if (flag2)
			{
				this.victimRotation = this.victimBoplBody.rotation;
				bool flag3 = isPlayer;
				if (flag3)
				{
					BounceBall component = this.victimBoplBody.GetComponent<BounceBall>();
					bool flag4 = component != null;
					if (flag4)
					{
						// Passing null detaches any rope before the victim is deactivated.
						component.AttachRope(null, component.topAttachment);
					}
				}
			}
			else
			{
				bool flag5 = this.victimPlayerBody != null;
				if (flag5)
				{
					this.victimRotation = this.victimPlayerBody.rotation;
					bool flag6 = this.victimPlayerBody.ropeBody != null && this.victimPlayerBody.ropeBody.enabled;
					if (flag6)
					{
						this.victimPlayerBody.AttachRope(null, this.victimPlayerBody.topAttachment);
					}
					MagnetGun component2 = this.victimPlayerBody.GetComponent<MagnetGun>();
					bool flag7 = component2 != null && !component2.IsDestroyed;
					if (flag7)
					{
						// Drops whatever the magnet gun holds so nothing stays attached to a
						// hidden player.
						component2.OnItemWasStolen();
					}
				}
			}
			// Fetched but not used further here.
			IPlayerIdHolder component3 = victim.GetComponent<IPlayerIdHolder>();
			this.LifeSpan = lifeSpan;
			this.Victim = victim;
			this.IsInitialized = true;
			this.age = Fix.Zero;
			this.hasPlayedTeleport2 = false;
			SpriteRenderer componentInChildren = victim.GetComponentInChildren<SpriteRenderer>();
			bool flag8 = componentInChildren != null;
			if (flag8)
			{
				this.spriteRen.sprite = componentInChildren.sprite;
				this.spriteRen.sortingLayerID = componentInChildren.sortingLayerID;
				this.spriteRen.sortingOrder = componentInChildren.sortingOrder;
				this.spriteRen.flipX = componentInChildren.flipX;
				this.spriteRen.flipY = componentInChildren.flipY;
				this.originalAlpha = componentInChildren.color.a;
				// Centre UV at (0.5, 0.5) with unit size so the whole copied sprite is drawn.
				this.spriteRen.material.SetVector("_UVCenter", new Vector4(0.5f, 0.5f, 1f, 1f));
			}
			bool flag9 = onDisappearResizableWallMaterial != null;
			if (flag9)
			{
				// Replaces the material set above, so any _UVCenter value applies only when no
				// wall material is given.
				this.spriteRen.material = onDisappearResizableWallMaterial;
				DPhysicsRoundedRect component4 = victim.GetComponent<DPhysicsRoundedRect>();
				bool flag10 = component4 != null;
				if (flag10)
				{
					Vec2 vec = component4.CalcExtents();
					this.spriteRen.material.SetFloat("_Scale", victim.transform.localScale.x);
					this.spriteRen.material.SetFloat("_BevelRadius", (float)component4.radius);
					this.spriteRen.material.SetFloat("_RWidth", (float)vec.x);
					this.spriteRen.material.SetFloat("_RHeight", (float)vec.y);
				}
			}
			base.transform.localScale = victim.transform.localScale;
			// Assigning rotation to itself.
			this.victimFixTrans.rotation = this.victimFixTrans.rotation;
			this.fixTrans.SyncTransform();
			// Captured before deactivation; lossyScale is the base the scale curve multiplies each
			// tick.
			this.originalScale = victim.transform.lossyScale;
			// Must come last: GetComponentInChildren and the reads above need the victim active.
			victim.SetActive(false);
			AudioManager.Get().Play("teleport");
		}
	}

	public override void Init()
	{
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
		bool flag = this.Victim == null;
		if (flag)
		{
			// Victim gone (for example destroyed elsewhere), so this effect has nothing left to
			// show.
			Updater.DestroyFix(base.gameObject);
		}
		else
		{
			bool flag2 = !this.IsInitialized && this.delay > Fix.Zero;
			if (flag2)
			{
				// Scaled by PlayerTimeScale so slow-motion also stretches the delay.
				this.DelayTimePassed += SimDeltaTime * GameTime.PlayerTimeScale;
				bool flag3 = this.DelayTimePassed > this.delay;
				if (flag3)
				{
					// Always passes isPlayer false, so a delayed tunnel never relocates the
					// victim.
					this.Init(this.Victim, this.delayedParameter2, this.delayedParameter3, false);
				}
			}
			bool isInitialized = this.IsInitialized;
			if (isInitialized)
			{
				// Runs the release once age passes LifeSpan; the rest of this tick still runs on
				// the now-destroyed object.
				bool flag4 = this.age > this.LifeSpan;
				if (flag4)
				{
					this.Victim.SetActive(true);
					Updater.DestroyFix(base.gameObject);
				}
				this.age += GameTime.PlayerTimeScale * SimDeltaTime;
				this.fixTrans.position = this.victimFixTrans.position;
				this.fixTrans.rotation = this.victimFixTrans.rotation;
				// Duration of the scale curve, taken from its last key; the final that many
				// seconds play the curve backwards as the reappear phase.
				float time = this.ScaleAnim.keys[this.ScaleAnim.keys.Length - 1].time;
				// Example: LifeSpan 3 and curve length 1 mean shrinking for age below 2, then
				// reappearing.
				bool flag5 = this.age < this.LifeSpan - (Fix)time;
				if (flag5)
				{
					float num = this.ScaleAnim.Evaluate((float)this.age);
					base.transform.localScale = new Vector3(num * this.originalScale.x, num * this.originalScale.y, this.originalScale.z);
					this.spriteRen.color = new Color(this.spriteRen.color.r, this.spriteRen.color.g, this.spriteRen.color.b, this.originalAlpha * this.OpacityAnim.Evaluate((float)this.age));
				}
				else
				{
					bool flag6 = this.isPlayer;
					if (flag6)
					{
						Vec2 position = this.victimFixTrans.position;
						// The victim is moved while still hidden, so the particles can trace from
						// the old spot to the new one.
						this.determinePlayerReleasePosition();
						Vec2 position2 = this.victimFixTrans.position;
						this.spawnPlayerMoveEffect(position, position2);
						// Cleared so the relocation happens only once, on the first reappear tick.
						this.isPlayer = false;
					}
					bool flag7 = !this.hasPlayedTeleport2;
					if (flag7)
					{
						AudioManager.Get().Play("teleport2");
						this.hasPlayedTeleport2 = true;
					}
					// Time left, clamped to 0..1 and fed into the same curves, so the shrink plays
					// in reverse. Example: LifeSpan 3, age 2.4 gives 0.6.
					float num2 = Mathf.Clamp01((float)this.LifeSpan - (float)this.age);
					float num3 = this.ScaleAnim.Evaluate(num2);
					base.transform.localScale = new Vector3(num3 * this.originalScale.x, num3 * this.originalScale.y, this.originalScale.z);
					this.spriteRen.color = new Color(this.spriteRen.color.r, this.spriteRen.color.g, this.spriteRen.color.b, this.originalAlpha * this.OpacityAnim.Evaluate(num2));
				}
			}
		}
	}

	/// <summary>
	/// Emits a particle trail from the old position to the new one when the move is long enough.
	/// </summary>
	private void spawnPlayerMoveEffect(Vec2 from, Vec2 to)
	{
		float num = 5f;
		Vector3 vector = (Vector3)to - (Vector3)from;
		// Threshold on the squared distance: 5 means moves shorter than about 2.24 units spawn
		// nothing.
		bool flag = vector.sqrMagnitude > num;
		if (flag)
		{
			ParticleSystem particleSystem = Instantiate<ParticleSystem>(this.onPlayerHitParticlePrefab, (Vector3)from, Quaternion.identity);
			ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = particleSystem.velocityOverLifetime;
			velocityOverLifetime.orbitalOffsetX = new ParticleSystem.MinMaxCurve
			{
				constantMin = vector.x,
				constantMax = vector.x,
				mode = ParticleSystemCurveMode.TwoConstants
			};
			velocityOverLifetime.orbitalOffsetY = new ParticleSystem.MinMaxCurve
			{
				constantMin = vector.y - 0.5f,
				constantMax = vector.y + 0.5f,
				mode = ParticleSystemCurveMode.TwoConstants
			};
			float num2 = 0.25f;
			// Speed that would cover the distance in 0.25 s.
			float num3 = vector.magnitude / num2;
			bool flag2 = num3 > 100f;
			if (flag2)
			{
				// Above 100, a fixed 0.25 s lifetime at speed distance/0.25 is kept, pulling
				// particles inward.
				velocityOverLifetime.radial = -num3;
			}
			else
			{
				// At most 100 speed, the speed is fixed at 100 and the lifetime becomes
				// distance/100 instead. Example: distance 20 gives 0.2 s.
				num3 = -100f;
				velocityOverLifetime.radial = num3;
				num2 = -Mathf.Abs(vector.magnitude) / num3;
				ParticleSystem.MainModule main = particleSystem.main;
				main.startLifetime = num2;
			}
		}
	}

	/// <summary>
	/// Picks the release point. A grounded player is put on a random sticky platform; anyone else
	/// is put at a random free spot in the air above the platforms.
	/// </summary>
	private void determinePlayerReleasePosition()
	{
		PlayerPhysics component = this.victimFixTrans.GetComponent<PlayerPhysics>();
		PhysicsBodyList<RoundedRect> array = DetPhysics.Get().roundedRects;
		DetPhysics detPhysics = DetPhysics.Get();
		bool flag = component != null && component.IsGrounded();
		if (flag)
		{
			Vec2 position = this.victimFixTrans.position;
			List<int> list = new List<int>(detPhysics.roundedRects.Length);
			// Platforms must reach at least half a unit above the water line.
			Fix fix = SceneBounds.WaterHeight + (Fix)0.5;
			// A far-up point, so GetClosestPoint returns each rect's top surface.
			Vec2 vec = new Vec2(Fix.Zero, (Fix)1000L);
			for (int i = 0; i < detPhysics.roundedRects.Length; i++)
			{
				bool flag2 = DetPhysics.IsActive(detPhysics.roundedRects.physicsParents[i]) && SceneBounds.IsInSceneBounds(detPhysics.roundedRects.colliders[i].Pos()) && detPhysics.roundedRects.colliders[i].GetClosestPoint(vec).y > fix;
				if (flag2)
				{
					Vec2 vec2 = detPhysics.roundedRects.colliders[i].Pos();
					// Skips platforms too far away horizontally, using the blast-zone Y max as the
					// distance limit.
					bool flag3 = Fix.Abs(vec2.x - this.victimFixTrans.position.x) > SceneBounds.BlastZone_YMax;
					if (flag3)
					{
						Tools.Debug_DrawLine(vec2, new Vec2((Fix)0L, (Fix)1000L), Color.red, 10f);
					}
					else
					{
						list.Add(i);
					}
				}
			}
			// With no candidate platform the player stays where it is.
			bool flag4 = list.Count == 0;
			if (!flag4)
			{
				int num = Updater.RandomInt(0, list.Count);
				int num2 = list[num];
				PhysicsParent physicsParent = detPhysics.roundedRects.physicsParents[num2];
				StickyRoundedRectangle component2 = physicsParent.fixTrans.GetComponent<StickyRoundedRectangle>();
				bool flag5 = component2 == null;
				// A platform without StickyRoundedRectangle leaves the player in place.
				if (!flag5)
				{
					// Up to 10 random spots along the platform. A spot counts only if the
					// player-centre point above it lies outside every other rect.
					for (int j = 0; j < 10; j++)
					{
						Fix fix2 = Updater.RandomFix(Fix.Zero, Fix.One);
						Vec2 vec3 = component2.PositionFromLocalPlayerPos(fix2, Fix.Zero);
						Vec2 vec4 = vec3 + component2.currentNormal(vec3) * component.radius;
						bool flag6 = false;
						for (int k = 0; k < detPhysics.roundedRects.Length; k++)
						{
							Tools.Debug_DrawPos(vec3, Color.blue, 2f);
							Tools.Debug_DrawLine(vec3, vec4, Color.black, 2f);
							bool flag7 = detPhysics.roundedRects.physicsParents[k].hierarchyNumber != physicsParent.hierarchyNumber && detPhysics.roundedRects.colliders[k].OverlapPoint(vec4);
							if (flag7)
							{
								flag6 = true;
								break;
							}
						}
						bool flag8 = vec3.y > fix && SceneBounds.IsInSceneBounds(vec3) && !flag6;
						if (flag8)
						{
							component.AttachToGround(component2, vec3);
							this.victimFixTrans.position = component.GetPlayerBody().position;
							return;
						}
					}
					// All 10 tries failed, so the player goes to the platform's top point without
					// being attached.
					this.victimFixTrans.position = detPhysics.roundedRects.colliders[num2].GetClosestPoint(vec);
				}
			}
		}
		else
		{
			Vec2 zero = Vec2.zero;
			for (int l = 0; l < array.Length; l++)
			{
				zero += array.colliders[l].Pos();
			}
			// Average platform centre. With no rects this divides by zero.
			zero /= (Fix)(long)array.Length;
			Tools.Debug_DrawPos(zero, Color.red, 10f);
			// The spawn box starts 4 units below that average, but never lower than 1 above water.
			Fix fix3 = zero.y - (Fix)4L;
			Fix fix4 = SceneBounds.BlastZone_XMin;
			Fix fix5 = SceneBounds.BlastZone_XMax;
			int num3 = 0;
			for (int m = 0; m < detPhysics.roundedRects.Length; m++)
			{
				bool flag9 = DetPhysics.IsActive(detPhysics.roundedRects.physicsParents[m]);
				if (flag9)
				{
					Vec2 vec5 = detPhysics.roundedRects.colliders[m].Pos();
					bool flag10 = Fix.Abs(vec5.x - this.victimFixTrans.position.x) > SceneBounds.BlastZone_YMax;
					if (flag10)
					{
						Tools.Debug_DrawPos(vec5, Color.red, 10f);
					}
					else
					{
						num3++;
						AABB aabb = PhysTools.ComputeBoundingBox(detPhysics.roundedRects.colliders[m], m);
						Tools.Debug_DrawAABB(aabb, Color.green, 10f);
						// fix4 ends up at the largest right edge and fix5 at the smallest left
						// edge, so the box spans every nearby platform. fix5 acts as the minimum
						// x.
						fix4 = Fix.Max(fix4, aabb.max.x);
						fix5 = Fix.Min(fix5, aabb.min.x);
					}
				}
			}
			// Falls back to a 60-unit-wide band centred on the player.
			bool flag11 = num3 == 0 || fix4 < fix5;
			if (flag11)
			{
				fix4 = this.victimFixTrans.position.x + (Fix)30L;
				fix5 = this.victimFixTrans.position.x - (Fix)30L;
			}
			Vec2 vec6 = new Vec2(fix5, Fix.Max(fix3, SceneBounds.WaterHeight + Fix.One));
			Vec2 vec7 = new Vec2(fix4, SceneBounds.Camera_YMax - (Fix)1.7);
			Tools.Debug_DrawAABB(new AABB
			{
				min = vec6,
				max = vec7
			}, Color.red, 10f);
			Vec2 vec8 = this.victimFixTrans.position;
			// Collapses an inverted box so RandomFix always gets min at or below max.
			bool flag12 = vec6.x > vec7.x;
			if (flag12)
			{
				vec6.x = vec7.x;
			}
			bool flag13 = vec6.y > vec7.y;
			if (flag13)
			{
				vec6.y = vec7.y;
			}
			// Up to 10 random tries for a point not inside any rect. If all fail, the last try is
			// used anyway.
			for (int n = 0; n < 10; n++)
			{
				Fix num4 = Updater.RandomFix(vec6.x, vec7.x);
				Fix num5 = Updater.RandomFix(vec6.y, vec7.y);
				vec8 = new Vec2(num4, num5);
				bool flag14 = !(bool)detPhysics.PointCheckAllRoundedRects(vec8);
				if (flag14)
				{
					break;
				}
			}
			this.victimFixTrans.position = vec8;
			PlayerBody component3 = this.victimFixTrans.GetComponent<PlayerBody>();
			bool flag15 = component3 != null;
			if (flag15)
			{
				// Cancels the player's own movement so it does not carry its old motion to the new
				// spot.
				component3.selfImposedVelocity = Vec2.zero;
			}
		}
	}

	private void determinePlayerReleasePosition_old()
	{
		PlayerPhysics component = this.victimFixTrans.GetComponent<PlayerPhysics>();
		Vec2 vec = this.victimFixTrans.position + Updater.RandomInsideUnitCircle() * (Fix)6L;
		bool flag = component != null;
		if (flag)
		{
			component.UnGround(true, true);
		}
		RaycastInformation raycastInformation = DetPhysics.Get().PointCheckAllRoundedRects(vec);
		bool flag2 = (bool)raycastInformation;
		if (flag2)
		{
			StickyRoundedRectangle component2 = raycastInformation.pp.fixTrans.GetComponent<StickyRoundedRectangle>();
			bool flag3 = component2 != null;
			if (flag3)
			{
				vec = component2.GetClosestPoint(vec);
			}
		}
		this.victimFixTrans.position = vec;
	}
}
