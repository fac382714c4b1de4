using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Builds the prefab of each ability table entry as the engine would load it: a GameObject named
/// after the entry with the components its code looks up, and the objects it spawns. Called by
/// GameAssets inside its prefab scope.
/// </summary>
public static class AbilityPrefabs
{
	public static GameObject Build(string abilityName)
	{
		switch (abilityName)
		{
			case "None":
				return MatchPrefabs.Object("None", null).AddComponent<NullAbility>().gameObject;
			case "Random":
				return Random();
			case "Dash":
				return Dash();
			case "Grenade":
				return Grenade();
			case "Bow":
				return Bow();
			case "Blink gun":
				return BlinkGun();
			case "Rock":
				return Rock();
			case "Missile":
				return Missile();
			case "Spike":
				return Spike();
			case "Roll":
				return Roll();
			case "Teleport":
				return Teleport();
			case "Invisibility":
				return Invisibility();
			case "Grow ray":
				return ScaleRay("Grow ray", (Fix)0.5f);
			case "Shrink ray":
				return ScaleRay("Shrink ray", -(Fix)0.5f);
			case "Smoke":
				return Smoke();
			case "Mine":
				return Mine();
			case "Shockwave":
				return Shockwave();
			case "Grappling hook":
				return GrapplingHook();
			case "Drill":
				return Drill();
			case "Meteor":
				return Meteor();
			case "Punch":
				return Punch();
			case "Beam":
				return Beam();
			case "Black hole":
				return BlackHole();
			case "Time stop":
				return TimeStop();
			case "Revive":
				return Revive();
			case "Duplicator":
				return Duplicator();
			case "Magnet":
				return Magnet();
			case "Sword":
				return Sword();
			case "Platform":
				return Platform();
			case "Push platform":
				return PushPlatform();
			case "Engine":
				return Engine();
			case "Spark node":
				return SparkNode();
			case "Spark shot":
				return SparkShot();
			case "Fireball":
				return Fireball();
			case "Darkness":
				return CastSpell("Darkness", null);
			default:
				return null;
		}
	}

	// A slot rolled into another ability when the player spawns.
	static GameObject Random()
	{
		GameObject go = Transform("Random", 1, Box());
		RandomAbility random = go.AddComponent<RandomAbility>();
		random.abilityIcons = GameAssets.AbilityIcons;
		random.abilityIcons_demo = GameAssets.AbilityIconsDemo;
		return go;
	}

	static GameObject Dash()
	{
		GameObject go = Transform("Dash", 2, Box());
		Dash dash = go.AddComponent<Dash>();
		dash.pauseLength = (Fix)0.1f;
		dash.dashLength = 12;
		dash.dashSprite = GameAssets.BlankSprite;
		dash.anticipationSprite = GameAssets.BlankSprite;
		dash.colliders = LayerMask.GetMask("wall", "Player", "Projectile", "item", "weapon");
		SpriteRenderer smear = Child("Smear", go).AddComponent<SpriteRenderer>();
		Serialized.Set(dash, "SmearFrame", smear);
		Serialized.Set(dash, "SmearFrameEffectPrefab", smear);
		return go;
	}

	// Holds a grenade in the hands, thrown on release, exploding on a player or after a while.
	static GameObject Grenade()
	{
		GameObject go = Thrower("Grenade", 3, true);
		ThrowItem2 thrower = go.GetComponent<ThrowItem2>();

		GameObject grenade = Item("GrenadeItem", (Fix)0.4f, true);
		Grenade timer = grenade.AddComponent<Grenade>();
		timer.timedExplosion = true;
		timer.detonationTime = 3;
		timer.hasBeenThrown = false;
		grenade.AddComponent<GrenadeExplode>().explosion = Explosion("GrenadeExplosion", (Fix)2.5f).GetComponent<Explosion>();
		thrower.ItemPrefab = grenade.GetComponent<BoplBody>();
		return go;
	}

	// Loads and shoots an arrow in the aimed direction; the longer it loads, the faster it flies.
	static GameObject Bow()
	{
		GameObject go = Transform("Bow", 2, Box());
		BowTransform bow = go.AddComponent<BowTransform>();
		bow.RotationSpeed = 10;
		bow.FirepointOffset = new Vec2(Fix.Zero, (Fix)1.3f);
		bow.KnockBack = 5;
		// The bow turns to the aim on the ground too, so its arrows leave from its tip along the aim.
		Serialized.Set(go.GetComponent<PlayerPhysics>(), "SyncRotationToPlatform", false);
		Serialized.Set(bow, "ArrowSpeed", (Fix)8);
		bow.animData = MatchArt.Animations(2, 4, new[] { "transform", "load", "loop", "fireGround", "fireAir" });

		GameObject arrow = Body("Arrow", "Projectile", Circle((Fix)0.25f, false));
		arrow.AddComponent<Projectile>();
		arrow.AddComponent<Arrow>().StickTo = LayerMask.GetMask("wall");
		Serialized.Set(bow, "Arrow", arrow.GetComponent<BoplBody>());
		return go;
	}

	// A gun whose ray blinks what it hits out of the level for a while.
	static GameObject BlinkGun()
	{
		GameObject go = Gun("Blink gun", 2);
		ShootQuantum quantum = go.AddComponent<ShootQuantum>();
		quantum.collisionMask = LayerMask.GetMask("wall", "Player", "Water", "RigidBodyAffector", "orb", "weapon", "EffectorZone", "item", "Projectile");
		quantum.raycastEffectSpacing = 0.5f;
		quantum.WaterExplosion = MatchArt.Effect();
		quantum.WaterRing = MatchArt.Effect();
		quantum.RayCastEffect = MatchArt.Effect();
		quantum.RaycastParticlePrefab = MatchArt.Particles();
		quantum.RaycastParticleHitPrefab = MatchArt.Particles();
		quantum.onHitWallMaterail = MatchArt.Material();
		quantum.onHitResizableWallMaterail = MatchArt.Material();
		quantum.onDissapearResizableWallMaterail = MatchArt.Material();
		quantum.onHitBlackHoleMaterial = MatchArt.Material();
		quantum.onPlayerHitCD = 1;

		GameObject tunnel = MatchPrefabs.Object("QuantumTunnel", null, "effect");
		tunnel.AddComponent<FixTransform>();
		tunnel.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		QuantumTunnel quantumTunnel = tunnel.AddComponent<QuantumTunnel>();
		quantumTunnel.ScaleAnim = MatchArt.Curve(0, 0, 0.2f, 1, 1, 1);
		quantumTunnel.OpacityAnim = MatchArt.Curve(0, 1, 1, 1);
		quantumTunnel.onPlayerHitParticlePrefab = MatchArt.Particles();
		quantum.QuantumTunnelPrefab = quantumTunnel;
		return go;
	}

	// A gun that fires a missile, which explodes on what it touches.
	static GameObject Missile()
	{
		GameObject go = Gun("Missile", 3);
		ShootProjectile shooter = go.AddComponent<ShootProjectile>();
		shooter.projectileSpeed = 15;
		Serialized.Set(shooter, "projectilePrefab", MissileItem("MissileItem").GetComponent<Item>());
		return go;
	}

	// A rocket pushed along its own up, exploding on what it touches.
	static GameObject MissileItem(string name)
	{
		GameObject missile = Item(name, (Fix)0.4f, false);
		missile.GetComponent<BoplBody>().gravityScale = Fix.Zero;
		missile.AddComponent<SpriteAnimator>();
		GameObject flame = Child("Flame", missile);
		flame.AddComponent<SpriteAnimator>();
		PlayAnimation flameAnimation = flame.AddComponent<PlayAnimation>();
		flameAnimation.data = MatchArt.Animations(2, 4, new[] { "flame" });
		flameAnimation.animationToPlay = "flame";
		Missile rocket = missile.AddComponent<Missile>();
		rocket.animData = MatchArt.Animations(2, 4, new[] { "rocketR", "rocketL" });
		rocket.particleSmokePrefab = MatchArt.Particles();
		rocket.flameAnimator = flameAnimation;
		rocket.onHitExplosionPrefab = Explosion(name + "Explosion", 2).GetComponent<Explosion>();
		return missile;
	}

	// Turns into a rock ball that bounces around and kills whom it touches.
	static GameObject Rock()
	{
		GameObject go = Form("Rock", 3, Circle((Fix)0.9f, true));
		go.AddComponent<BoplBody>();
		Child("Trail", go).AddComponent<SpriteRenderer>();
		go.GetComponent<Ability>().KillPlayersOnContact = true;
		BounceBall ball = go.AddComponent<BounceBall>();
		// Added to the scale each tick: none, the ball keeps the size it enters with.
		ball.scaleOnEnter = MatchArt.FixedCurve(0, 0, 1, 0);
		ball.ScaleOnExit = MatchArt.FixedCurve(0, 1, 0.2f, 1);
		ball.minRopeLength = 2;
		ball.ropePullStr = 1;
		ball.sqrdMaxRopeSeparation = 100;
		return go;
	}

	// Slams a spike out of the far side of the platform the player stands on.
	static GameObject Spike()
	{
		GameObject go = Transform("Spike", 2, Box());
		go.GetComponent<Ability>().OnlyCastableOnGround = true;
		Spike spike = go.AddComponent<Spike>();
		Serialized.Set(spike, "animData", MatchArt.Animations(2, 4, new[] { "cast", "recover" }));
		Serialized.Set(spike, "dustParticlePrefab", Dust());
		Serialized.Set(spike, "dustParticle2Prefab", Dust());

		GameObject attack = MatchPrefabs.Object("SpikeAttack", null, "LethalTerrain");
		attack.AddComponent<FixTransform>();
		attack.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		DPhysicsBox box = attack.AddComponent<DPhysicsBox>();
		Serialized.Set(box, "startExtents", new Vec2((Fix)0.4f, (Fix)1.5f));
		box.manuallyCallInit = true;
		attack.AddComponent<BoplBody>().gravityScale = Fix.Zero;
		attack.AddComponent<Explosion>().hitBoxActiveOnlyFirstFrame = false;
		Serialized.Set(spike, "spikePrefab", attack.AddComponent<SpikeAttack>());
		return go;
	}

	// Charges, then rolls along the ground fast, killing whom it rolls into.
	static GameObject Roll()
	{
		GameObject go = Transform("Roll", 3, Circle((Fix)0.76f, false));
		GameObject wave = Child("RollWave", go);
		wave.AddComponent<SpriteAnimator>();
		Roll roll = go.AddComponent<Roll>();
		roll.MaxSpeed = 40;
		roll.MinSpeed = 10;
		roll.speedCurve = MatchArt.FixedCurve(0, 1, 1, 0.3f);
		roll.trailWidthCurve = MatchArt.FixedCurve(0, 1, 1, 0);
		roll.chargingMovement = MatchArt.FixedCurve(0, 1, 1, 0);
		roll.rollWave = wave;
		roll.animData = MatchArt.Animations(2, 4, new[] { "startup", "loop", "wave", "bigWave", "rollFast", "ball" });
		roll.slimeTrail = Child("SlimeTrail", go).AddComponent<SpriteRenderer>();
		roll.collidesWith = LayerMask.GetMask("Player");
		roll.EarlyReleaseJumpStr = 10;
		GameObject trail = MatchPrefabs.Object("DashTrail", null, "effect");
		trail.AddComponent<FollowTransform>();
		roll.DashTrailPrefab = trail.AddComponent<ParticleSystem>();
		return go;
	}

	// Puts down a portal the first time and swaps everyone near the caster with it the second time.
	static GameObject Teleport()
	{
		GameObject go = Instant("Teleport", 3);
		Teleport teleport = go.AddComponent<Teleport>();
		go.GetComponent<InstantAbility>().funcOnEnter.AddPersistentListener(teleport, "CastAbility");
		teleport.upCastOffset = Fix.One;
		teleport.radius = 3;
		teleport.onCastParticlePrefab = PortalParticles();
		teleport.onSpawnIndicatorParticlePrefab = PortalParticles();
		teleport.onCastParticlePrefabSmall = PortalParticles();
		teleport.betweenPortalsParticlePrefab = MatchArt.Particles();

		GameObject indicator = MatchPrefabs.Object("TeleportIndicator", null, "spell");
		indicator.AddComponent<FixTransform>();
		indicator.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		DPhysicsCircle circle = indicator.AddComponent<DPhysicsCircle>();
		Serialized.Set(circle, "startRadius", Fix.One);
		indicator.AddComponent<ParticleSystem>();
		TeleportIndicator portal = indicator.AddComponent<TeleportIndicator>();
		portal.teleportRadius = 3;
		portal.coreParticleRef = MatchPrefabs.Object("Core", indicator.transform, "effect").AddComponent<ParticleSystem>();
		portal.maxScale = 3;
		portal.minScale = (Fix)0.3f;
		portal.teleportableThings = LayerMask.GetMask("Player", "item", "Projectile", "weapon", "RigidBodyAffector", "ability", "wall");
		GameObject effect = MatchPrefabs.Object("TeleportedObjectEffect", null, "effect");
		effect.AddComponent<FixTransform>();
		effect.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		TeleportedObjectEffect teleported = effect.AddComponent<TeleportedObjectEffect>();
		teleported.spawnParticlePrefab = MatchArt.Particles();
		teleported.duration = (Fix)0.2f;
		portal.teleportingSpriteEffectPrefab = teleported;
		teleport.tpiPrefab = portal;
		return go;
	}

	// Makes the caster see-through for a while.
	static GameObject Invisibility()
	{
		GameObject go = Instant("Invisibility", 4);
		go.GetComponent<InstantAbility>().isInvisibilty = true;
		Invisibility invisibility = go.AddComponent<Invisibility>();
		invisibility.cooldown = 4;
		go.GetComponent<InstantAbility>().funcOnEnter.AddPersistentListener(invisibility, "CastInvisibility");
		return go;
	}

	// A gun whose ray grows (or with a negative step shrinks) what it hits.
	static GameObject ScaleRay(string name, Fix step)
	{
		GameObject go = Gun(name, 2);
		ShootScaleChange ray = go.AddComponent<ShootScaleChange>();
		ray.collisionMask = LayerMask.GetMask("wall", "Player", "Water", "RigidBodyAffector", "orb", "spell", "item", "weapon", "Projectile");
		ray.collisionMaskNoWater = LayerMask.GetMask("wall", "Player", "RigidBodyAffector", "orb", "spell", "item", "weapon", "Projectile");
		ray.raycastEffectSpacing = 0.5f;
		ray.WaterExplosion = MatchArt.Effect();
		ray.WaterRing = MatchArt.Effect();
		ray.RayCastEffect = MatchArt.Effect();
		ParticleSystem rayParticles = MatchPrefabs.Object("RayParticles", null, "effect").AddComponent<ParticleSystem>();
		MatchPrefabs.Object("Child", rayParticles.transform, "effect").AddComponent<ParticleSystem>();
		ray.RaycastParticlePrefab = rayParticles;
		ray.RaycastParticleHitPrefab = MatchArt.Particles();
		GameObject flare = MatchPrefabs.Object("GrowthFlare", null, "effect");
		flare.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		GrowthFlare growthFlare = flare.AddComponent<GrowthFlare>();
		growthFlare.opacityAnim01 = MatchArt.Curve(0, 1, 0.5f, 0);
		ray.flarePrefab = growthFlare;

		GameObject scaler = MatchPrefabs.Object("ScaleChanger", null, "effect");
		scaler.AddComponent<FixTransform>();
		ScaleChanger changer = scaler.AddComponent<ScaleChanger>();
		changer.scaleAnimation = MatchArt.FixedCurve(0, 1, 0.5f, 0);
		changer.multiplier = step / 10;
		changer.PlayerMultiplier = step / 10;
		changer.smallNonPlayersMultiplier = step / 5;
		changer.inverseMassBeforeConsideredBig = (Fix)0.5f;
		ray.ScaleChangerPrefab = changer;
		return go;
	}

	// A grenade that bursts into a cloud of smoke, which explodes when something sets it off.
	static GameObject Smoke()
	{
		GameObject go = Thrower("Smoke", 3, false);
		GameObject grenade = Item("SmokeGrenadeItem", (Fix)0.4f, true);
		Grenade timer = grenade.AddComponent<Grenade>();
		timer.timedExplosion = true;
		timer.detonationTime = 2;
		timer.hasBeenThrown = false;
		SmokeGrenadeExplode2 burst = grenade.AddComponent<SmokeGrenadeExplode2>();
		burst.SmokeExplosion = MatchArt.Effect();
		burst.cloudOffsets = new[] { Vec2.zero, new Vec2(Fix.One, Fix.Zero), new Vec2(-Fix.One, Fix.Zero) };

		GameObject cloud = MatchPrefabs.Object("Smoke", null, "Smoke");
		cloud.AddComponent<FixTransform>();
		cloud.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		Child("Inner", cloud);
		cloud.AddComponent<SpriteAnimator>();
		cloud.AddComponent<Item>();
		Serialized.Set(cloud.AddComponent<DPhysicsCircle>(), "startRadius", Fix.One);
		FlammableSmoke smoke = cloud.AddComponent<FlammableSmoke>();
		smoke.animData = MatchArt.Animations(2, 4, new[] { "enter", "loop" });
		smoke.SmokeRadius = new[] { Fix.One, (Fix)1.5f };
		smoke.ExplosionPrefab = Explosion("SmokeExplosion", 2).GetComponent<Explosion>();
		burst.Smoke = smoke;
		go.GetComponent<ThrowItem2>().ItemPrefab = grenade.GetComponent<BoplBody>();
		return go;
	}

	// A mine that hovers, arms, chases a player in range and explodes.
	static GameObject Mine()
	{
		GameObject go = Thrower("Mine", 3, true);
		// Put down where the hands hold it, not thrown: its Grenade counts as thrown from the start.
		GameObject mine = Item("MineItem", (Fix)0.5f, false);
		mine.GetComponent<BoplBody>().gravityScale = Fix.Zero;
		// Damps its hover force, so that it bobs in place: at 0.97 a tick within a unit of where it was put, in reach of
		// a player beneath it.
		mine.GetComponent<BoplBody>().airFriction01 = (Fix)0.97f;
		mine.AddComponent<Grenade>();
		Mine state = mine.AddComponent<Mine>();
		state.Light = Child("Light", mine).GetComponent<SpriteRenderer>();
		state.Igniters = LayerMask.GetMask("Explosion", "Projectile", "LethalTerrain");
		state.ScansFor = LayerMask.GetMask("Player");
		// Its shake moves it by up to 6 times this a tick: it shakes within its own size.
		state.shakeForce = (Fix)0.05f;
		state.Explosion = Explosion("MineExplosion", (Fix)2.5f).GetComponent<Explosion>();
		Serialized.Set(state, "AnimateArmedFlash", MatchArt.Curve(0, 0, 0.5f, 1, 1, 0));
		go.GetComponent<ThrowItem2>().ItemPrefab = mine.GetComponent<BoplBody>();
		return go;
	}

	// A quick spell: a gust that pushes everything around the caster away.
	static GameObject Shockwave()
	{
		GameObject go = Transform("Shockwave", 2, Circle((Fix)0.76f, false));
		QuickSpell spell = go.AddComponent<QuickSpell>();
		Serialized.Set(spell, "animData", MatchArt.Animations(2, 4, new[] { "castAir", "exit" }));
		Serialized.Set(spell, "ParticleCastPrefab", MatchArt.Particles());
		Serialized.Set(spell, "AudioToPlayOnCast", "gust");

		Serialized.Set(spell, "spell", Gust(true).gameObject);
		return go;
	}

	// A push outwards from a point, on its first frame.
	static Shockwave Gust(bool isGustAbility)
	{
		GameObject gust = MatchPrefabs.Object("Gust", null, "effect");
		gust.AddComponent<FixTransform>();
		Shockwave wave = gust.AddComponent<Shockwave>();
		wave.defaultForce = 20;
		wave.platformForce = 2;
		wave.collisionMask = LayerMask.GetMask("Player", "item", "Projectile", "RigidBodyAffector", "weapon");
		wave.forceCurve01 = MatchArt.FixedCurve(0, 1, 0.1f, 0);
		wave.killAfterOnFrame = true;
		wave.isGustAbility = isGustAbility;
		return wave;
	}

	// Fires a hook on a rope; where it catches, the rope holds the caster, and casting again reels it in.
	static GameObject GrapplingHook()
	{
		GameObject go = Instant("Grappling hook", 1);
		InstantAbility ability = go.GetComponent<InstantAbility>();
		ability.isHookshot = true;
		HookshotInstant hookshot = go.AddComponent<HookshotInstant>();
		ability.funcOnEnter.AddPersistentListener(hookshot, "UseAbility");
		hookshot.hookSpawnOffset = 1;
		hookshot.hookSpeed = 25;
		hookshot.framesBetweenReelIns = 1;
		hookshot.startingSegmentSeparation = (Fix)0.5f;
		hookshot.reeledInSegmentSeparation = (Fix)0.2f;
		hookshot.ReelInSpeed = (Fix)0.1f;
		hookshot.separationBeforeReelinDeletion = (Fix)0.25f;
		hookshot.cooldown = 1;

		GameObject rope = MatchPrefabs.Object("Rope", null, "Rope");
		rope.AddComponent<FixTransform>();
		rope.AddComponent<MeshFilter>();
		rope.AddComponent<MeshRenderer>().material = MatchArt.Material();
		Rope line = rope.AddComponent<Rope>();
		line.sprite = GameAssets.BlankSprite;
		line.color = Color.white;
		line.ReelOutSpeed = Fix.Zero;
		line.segmentsAffectedByReelOut = 4;
		line.segmentWaveLength = 2;
		line.reelOutSegmentSpeed = 20;
		line.maxTravelTime = 2;
		hookshot.ropePrefab = line;

		GameObject hook = MatchPrefabs.Object("RopeHook", null, "weapon");
		hook.AddComponent<FixTransform>();
		hook.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		Circle((Fix)0.3f, true)(hook);
		RopeAttachment attachment = hook.AddComponent<RopeAttachment>();
		attachment.pullStr = 1;
		attachment.platformPullStr = 1;
		attachment.boulderPullStr = 1;
		attachment.platformHeavinessScaling = 1;
		attachment.stretchBeforeBreak = 100;
		attachment.stretchBeforeBreak_platform = 100;
		attachment.platformMass01 = (Fix)0.5f;
		attachment.nonPlatformMass = (Fix)0.5f;
		RopeHook ropeHook = hook.AddComponent<RopeHook>();
		ropeHook.onHitParticlePrefab = MatchArt.Particles();
		ropeHook.segmentSpeedFalloff01 = (Fix)0.5f;
		ropeHook.timeUntilFall = 2;
		hookshot.hookPrefab = ropeHook;
		return go;
	}

	// Bores through the ground along the aimed direction while the button is held, killing what the tip touches.
	static GameObject Drill()
	{
		GameObject go = Form("Drill", 3, Box());
		Drill drill = go.AddComponent<Drill>();
		drill.particleSystemPrefab = ParticleChain(null, 3);
		drill.dustCloudParticlePrefab = ParticleChain(null, 3);
		drill.platformDependentColors = new List<Drill.PlatformColors>();
		Serialized.Set(drill, "slimeTrail_dark", Child("TrailDark", go).GetComponent<SpriteRenderer>());
		Serialized.Set(drill, "slimeTrail_medium", Child("TrailMedium", go).GetComponent<SpriteRenderer>());
		Serialized.Set(drill, "slimeTrail_light", Child("TrailLight", go).GetComponent<SpriteRenderer>());
		drill.animData = MatchArt.Animations(2, 4, new[] { "enter", "loop", "exit" });
		drill.drillOffset = new Vec2(Fix.Zero, -(Fix)0.5f);
		drill.drillHitbox = new Vec2((Fix)0.4f, (Fix)0.4f);
		drill.drillables = LayerMask.GetMask("wall");
		drill.gravityStr = 60;
		drill.drillstr = 10;
		drill.rotationSpeedAir = 6;
		drill.SpeedToRotationSpeed01 = MatchArt.FixedCurve(0, 1, 30, 1);
		drill.minSpeedBeforeDustCloud = 4;
		drill.minSpeedBeforeDustCloudOnEntry = 4;
		drill.minUndergroundSpeed = 10;
		drill.keepStrongGravitySeconds = (Fix)0.3f;
		drill.strongGravity = 100;

		HitboxCombo combo = go.AddComponent<HitboxCombo>();
		combo.hitBoxDefinitions = new List<HitboxCombo.Box> { new HitboxCombo.Box { offset = new Vec2(Fix.Zero, -(Fix)0.7f), extents = new Vec2((Fix)0.4f, (Fix)0.4f) } };
		GameObject hitbox = MatchPrefabs.Object("DrillHitbox", null, "Explosion");
		hitbox.AddComponent<FixTransform>();
		combo.hitboxPrefab = hitbox.AddComponent<DPhysicsBox>();
		combo.hitboxPrefab.manuallyCallInit = true;
		hitbox.AddComponent<Hitbox>();
		return go;
	}

	// Lifts, charges while the button is held, then slams straight down onto the platform below with a shockwave.
	static GameObject Meteor()
	{
		GameObject go = Transform("Meteor", 3, Box());
		MeteorSmash meteor = go.AddComponent<MeteorSmash>();
		meteor.jumpSpeed = 20;
		meteor.holdSpeed = 1;
		meteor.speedCurve = MatchArt.FixedCurve(0, 1, 0.3f, 0);
		meteor.spinCurve = MatchArt.FixedCurve(0, 0, 1, 0);
		meteor.animData = MatchArt.Animations(2, 4, new[] { "gEnter", "air", "hold", "aStartHold", "release" });
		meteor.raycastMask = LayerMask.GetMask("wall", "Water", "Player", "item", "Projectile");
		GameObject smoke = MatchPrefabs.Object("MeteorSmoke", null, "effect");
		ParticleChain(smoke.transform, 2);
		meteor.SmokePrefab = smoke;

		GameObject smear = MatchPrefabs.Object("MeteorSmear", null, "Explosion");
		smear.AddComponent<FixTransform>();
		smear.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		smear.AddComponent<SpriteAnimator>();
		DPhysicsBox box = smear.AddComponent<DPhysicsBox>();
		Serialized.Set(box, "startExtents", new Vec2((Fix)0.6f, Fix.One));
		box.manuallyCallInit = true;
		smear.AddComponent<Explosion>();
		smear.AddComponent<MeteorSmear>();
		meteor.SmearFramePrefab = smear;
		meteor.ShockwavePrefab = Gust(false);
		return go;
	}

	// Turns into a strong slime for the rest of its life: it walks, jumps and punches (ability button one).
	static GameObject Punch()
	{
		GameObject go = Transform("Punch", 3, Box());
		Machoman macho = go.AddComponent<Machoman>();
		macho.animData = MatchArt.Animations(4, 4, new[] { "transform", "idle", "run", "turn", "land", "runLand", "airLoop", "block", "punch1", "punch2", "punch3", "recovery1", "recovery2", "recovery3" }, "air");
		Serialized.Set(macho, "AbilityCooldowns", new Fix[] { (Fix)0.3f, Fix.One, Fix.One });
		Serialized.Set(macho, "hitboxesPunch1", new List<RectangleF> { new RectangleF { pos = new Vec2(Fix.One, Fix.Zero), size = new Vec2((Fix)1.5f, (Fix)1.5f) } });
		Serialized.Set(macho, "hitboxesPunch2", new List<RectangleF> { new RectangleF { pos = new Vec2(Fix.One, Fix.Zero), size = new Vec2((Fix)1.5f, (Fix)1.5f) } });
		Serialized.Set(macho, "hitboxesPunch3", new List<RectangleF> { new RectangleF { pos = new Vec2(Fix.One, -Fix.One), size = new Vec2((Fix)1.5f, (Fix)1.5f) } });
		Serialized.Set(macho, "punchableThings", (LayerMask)LayerMask.GetMask("Player", "item", "wall"));
		// Pressed into the platform underfoot lightly enough that a level platform only dips.
		Serialized.Set(macho, "ConstantDownForce", Fix.One);
		Serialized.Set(macho, "forceOnLanding", Fix.One);
		return go;
	}

	// Plants a staff and fires a beam from its tip while the button is held; the beam kills and pushes what it hits.
	static GameObject Beam()
	{
		GameObject go = Transform("Beam", 3, Box());
		Beam beam = go.AddComponent<Beam>();
		Serialized.Set(beam, "animData", MatchArt.Animations(2, 4, new[] { "enterFrame1", "enter", "enterUp", "enterAir", "loop", "loopUp", "loopAir", "exit", "exitUp", "exitAir" }));
		Serialized.Set(beam, "orbAnimData", MatchArt.Animations(2, 4, new[] { "sparks", "whiteEnter", "white", "whiteExit" }));
		Serialized.Set(beam, "orbAnimDataAir", MatchArt.Animations(2, 4, new[] { "whiteEnter" }));
		beam.handRenderer = Child("Hand", go).GetComponent<SpriteRenderer>();
		GameObject sparks = Child("Sparks", go);
		Serialized.Set(beam, "sparksAnimator", sparks.AddComponent<SpriteAnimator>());
		Serialized.Set(beam, "preGlowRen", Child("PreGlow", go).GetComponent<SpriteRenderer>());
		Serialized.Set(beam, "preGlowRen_refl", Child("PreGlowReflected", go).GetComponent<SpriteRenderer>());
		beam.playerColors = GameAssets.PlayerColors;
		beam.playerBeamColors = BeamColors();
		beam.exitScaleAnim = MatchArt.FixedCurve(0, 1, 1, 0);
		beam.exitScaleTime = (Fix)0.3f;
		beam.beamOffset = (Fix)0.5f;
		beam.hurtBoxExtentsAir = new Vec2((Fix)0.6f, (Fix)0.6f);
		beam.angularAimSpeed = (Fix)0.05f;
		beam.angularAimSpeedAnim01 = MatchArt.FixedCurve(0, 1, 1, 1);
		beam.maxAngle01 = Fix.One;
		beam.maxTime = 2;
		beam.maxTimeAir = 1;
		beam.minGroundedAngle = (Fix)0.2f;
		beam.upAlignmentUntilUpAnimationIsUsed = (Fix)0.7f;
		beam.preGlowAnim = MatchArt.Curve(0, 0, 1, 1);
		beam.glowEffectExitFadeSpeed = 1;

		GameObject orb = MatchPrefabs.Object("BeamOrb", null, "Explosion");
		orb.AddComponent<FixTransform>();
		orb.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		SpriteAnimator orbAnimator = orb.AddComponent<SpriteAnimator>();
		Circle((Fix)0.5f, true)(orb);
		orb.AddComponent<Explosion>().hitBoxActiveOnlyFirstFrame = false;
		orb.AddComponent<DisableIfNotHeld_deter>();
		OrbAnimation orbAnimation = orb.AddComponent<OrbAnimation>();
		orbAnimation.white = Child("White", orb).GetComponent<SpriteRenderer>();
		orbAnimation.orange = Child("Orange", orb).GetComponent<SpriteRenderer>();
		orbAnimation.yellow = Child("Yellow", orb).GetComponent<SpriteRenderer>();
		orbAnimation.red = Child("Red", orb).GetComponent<SpriteRenderer>();
		orbAnimation.particleOrange = ParticleChain(orb.transform, 1);
		orbAnimation.particleWhite = ParticleChain(orb.transform, 1);
		beam.OrbEffectPrefab = orbAnimator;

		// The beams themselves are the physics world's (DetPhysics): LevelScene hands it these prefabs.
		GameObject beamObject = MatchPrefabs.Object("BeamObject", null, "Explosion");
		beamObject.tag = "beam";
		beamObject.AddComponent<FixTransform>();
		DPhysicsBox box = beamObject.AddComponent<DPhysicsBox>();
		box.manuallyCallInit = true;
		beamObject.AddComponent<Explosion>().hitBoxActiveOnlyFirstFrame = false;
		BeamEffect effect = beamObject.AddComponent<BeamEffect>();
		effect.white = Child("White", beamObject).GetComponent<SpriteRenderer>();
		effect.yellow = Child("Yellow", beamObject).GetComponent<SpriteRenderer>();
		effect.orange = Child("Orange", beamObject).GetComponent<SpriteRenderer>();
		effect.red = Child("Red", beamObject).GetComponent<SpriteRenderer>();
		effect.additiveGlow = Child("Glow", beamObject).GetComponent<SpriteRenderer>();
		effect.whiteScale = MatchArt.Curve(0, 0, 1, 0);
		effect.whiteAura = MatchArt.Curve(0, 1, 1, 1);
		effect.particleFlareTOP = ParticleChain(beamObject.transform, 1);
		effect.particleFlareBOT = ParticleChain(beamObject.transform, 1);
		BeamObject beamBody = beamObject.AddComponent<BeamObject>();
		beamBody.baseWidth01 = Fix.One;
		// The hitbox reaches this far past each end of the beam, so that it overlaps what the beam's ray stops at.
		beamBody.extraLength = (Fix)0.25f;
		beamObjectPrefab = beamBody;

		GameObject hit = MatchPrefabs.Object("BeamHit", null, "effect");
		beamHitPrefab = hit.AddComponent<BeamHitAnim>();
		beamHitPrefab.white = BeamHitLayer("White", hit);
		beamHitPrefab.yellow = BeamHitLayer("Yellow", hit);
		beamHitPrefab.orange = BeamHitLayer("Orange", hit);
		beamHitPrefab.red = BeamHitLayer("Red", hit);
		GameObject after = Child("BeamAfterEffect", null);
		beamAfterEffectPrefab = after.AddComponent<beamAfterEffect>();
		beamAfterEffectPrefab.anim = MatchArt.Curve(0, 1, 0.3f, 0);
		return go;
	}

	static beamAfterEffect beamAfterEffectPrefab;
	static BeamObject beamObjectPrefab;
	static BeamHitAnim beamHitPrefab;

	// What the physics world draws and hits beams with (set in each level's DetPhysics).
	public static void SetBeamPrefabs(DetPhysics physics)
	{
		physics.beamObjectPrefab = beamObjectPrefab;
		physics.hitEffectPrefab = beamHitPrefab;
		physics.beamAfterEffectPrefab = beamAfterEffectPrefab;
		physics.beamAfterHitEffectPrefab = MatchArt.Particles();
		physics.playerBeamColors = BeamColors();
	}

	// One set of beam colours per player colour, then the neutral set (index 7) beams of other colours use.
	static BeamColorList BeamColors()
	{
		BeamColorList list = ScriptableObject.CreateInstance<BeamColorList>();
		list.beamColors = new DetPhysics.BeamColors[8];
		for (int i = 0; i < list.beamColors.Length; i++)
		{
			list.beamColors[i] = new DetPhysics.BeamColors { white = Color.white, yellow = Color.yellow, orange = new Color(1, 0.5f, 0), red = Color.red };
		}
		return list;
	}

	static SimpleSpriteAnimator BeamHitLayer(string name, GameObject parent)
	{
		SimpleSpriteAnimator layer = Child(name, parent).AddComponent<SimpleSpriteAnimator>();
		layer.animData = MatchArt.Animations(2, 4, new[] { "hit" });
		layer.animationToPlay = "hit";
		return layer;
	}

	// A charged spell whose black hole pulls in and swallows what comes near.
	static GameObject BlackHole()
	{
		GameObject hole = MatchPrefabs.Object("BlackHole", null, "RigidBodyAffector");
		hole.AddComponent<FixTransform>();
		hole.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		Serialized.Set(hole.AddComponent<DPhysicsCircle>(), "startRadius", Fix.One);
		BlackHole blackHole = hole.AddComponent<BlackHole>();
		blackHole.pullMask = LayerMask.GetMask("Player", "item", "Projectile", "wall", "RigidBodyAffector");
		blackHole.eatMask = LayerMask.GetMask("Player", "item", "Projectile");
		return CastSpell("Black hole", hole);
	}

	// A charged spell that stops time for everyone outside the caster's team.
	static GameObject TimeStop()
	{
		GameObject sphere = MatchPrefabs.Object("TimeStop", null, "effect");
		sphere.AddComponent<FixTransform>();
		sphere.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		TimeStop timeStop = sphere.AddComponent<TimeStop>();
		Serialized.Set(timeStop, "duration", 3f);
		Serialized.Set(timeStop, "InversionSphereScale", MatchArt.Curve(0, 0, 0.3f, 20));
		Serialized.Set(timeStop, "TimeScale", MatchArt.Curve(0, 0, 1, 0));
		Serialized.Set(timeStop, "ExitAlpha", MatchArt.Curve(0, 1, 0.3f, 0));
		return CastSpell("Time stop", sphere);
	}

	// The caster floats and channels a dark aura; held long enough, the spell (if any) is cast at the caster.
	static GameObject CastSpell(string name, GameObject spellPrefab)
	{
		GameObject go = Transform(name, 3, Circle((Fix)0.76f, false));
		CastSpell spell = go.AddComponent<CastSpell>();
		Serialized.Set(spell, "animData", MatchArt.Animations(2, 4, new[] { "idleToFall", "fallToLoop", "loop", "castSpell", "easeOutSpellCast" }));
		Serialized.Set(spell, "castTime", Fix.One);
		Serialized.Set(spell, "centerOffset", new Vec2(0, 3));
		Serialized.Set(spell, "spell", spellPrefab);
		Serialized.Set(spell, "cameraShake", MatchArt.Curve(0, 0, 1, 0.3f));
		Serialized.Set(spell, "soundEffectOnCast", "castSpell");
		Serialized.Set(spell, "soundLoopOnEntry", "castSpellLoop");
		spell.platformPushLayerMask = LayerMask.GetMask("wall");
		spell.squishLayerMask = LayerMask.GetMask("wall");
		spell.airResistance01 = (Fix)0.9f;
		spell.inverseMass = 1;

		GameObject auraObject = MatchPrefabs.Object("DarknessAura", go.transform, "effect");
		DarknessAura aura = auraObject.AddComponent<DarknessAura>();
		aura.redGlow = Child("RedGlow", auraObject).GetComponent<SpriteRenderer>();
		aura.blackGlow = Child("BlackGlow", auraObject).GetComponent<SpriteRenderer>();
		aura.blackStreams = Child("BlackStreams", auraObject).GetComponent<SpriteRenderer>();
		aura.BlackFade = Child("BlackFade", auraObject).GetComponent<SpriteRenderer>();
		aura.OrangeFlare = Child("OrangeFlare", auraObject).GetComponent<SpriteRenderer>();
		aura.character = go.GetComponent<SpriteRenderer>();
		aura.TargetColor = Color.black;
		aura.BlackBorderPrefab = Child("BlackBorder", null).GetComponent<SpriteRenderer>();
		aura.BlackSpherePrefab = Child("BlackSphere", null).GetComponent<SpriteRenderer>();
		aura.ExitEffectPrefab = Child("AuraExit", null).GetComponent<SpriteRenderer>();
		aura.RedGlowAnimation = MatchArt.Curve(0, 0, 1, 1);
		aura.BlackGlowAnimation = MatchArt.Curve(0, 0, 1, 1);
		aura.BlackStreamsAnimation = MatchArt.Curve(0, 0, 1, 1);
		aura.OrangeFlareAnimation = MatchArt.Curve(0, 0, 1, 1);
		aura.UnstableScale = MatchArt.Curve(0, 1, 1, 1.2f);
		auraObject.SetActive(false);
		Serialized.Set(spell, "Aura", aura);
		return go;
	}

	// A quick spell that marks the spot where the caster comes back once after dying.
	static GameObject Revive()
	{
		GameObject go = QuickSpell("Revive");
		go.AddComponent<Revive>();
		GameObject marker = MatchPrefabs.Object("RevivePosition", null, "spell");
		marker.AddComponent<FixTransform>();
		Circle((Fix)0.5f, false)(marker);
		marker.AddComponent<BoplBody>().gravityScale = Fix.Zero;
		marker.AddComponent<ParticleSystem>();
		Child("Inner", marker);
		Child("Outer", marker);
		marker.AddComponent<RevivePositionIndicator>();
		Serialized.Set(go.GetComponent<QuickSpell>(), "spell", marker);
		return go;
	}

	// A quick spell that sends a fireball flying right; it kills whom it touches and grows inside platforms.
	static GameObject Fireball()
	{
		GameObject go = QuickSpell("Fireball");
		Serialized.Set(go.GetComponent<QuickSpell>(), "shockwaveOffset", new Vec2(2, 0));
		GameObject ball = MatchPrefabs.Object("Fireball", null, "Projectile");
		ball.AddComponent<FixTransform>();
		ball.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		Circle((Fix)0.5f, false)(ball);
		ball.AddComponent<Projectile>();
		ball.AddComponent<DestroyIfOutsideSceneBounds>().DestroyIfTooFarX = true;
		Fireball fireball = ball.AddComponent<Fireball>();
		fireball.speed = 15;
		fireball.sizeIncrease = Fix.One;
		Serialized.Set(go.GetComponent<QuickSpell>(), "spell", ball);
		return go;
	}

	// The quick spell form: a short cast in the air that spawns its spell object.
	static GameObject QuickSpell(string name)
	{
		GameObject go = Transform(name, 3, Circle((Fix)0.76f, false));
		QuickSpell spell = go.AddComponent<QuickSpell>();
		Serialized.Set(spell, "animData", MatchArt.Animations(2, 4, new[] { "castAir", "exit" }));
		Serialized.Set(spell, "ParticleCastPrefab", MatchArt.Particles());
		return go;
	}

	// A gun whose ray copies what it hits: a player gets an ability-less clone, an item or platform a copy for a while.
	static GameObject Duplicator()
	{
		GameObject go = Gun("Duplicator", 3);
		ShootDuplicator duplicator = go.AddComponent<ShootDuplicator>();
		duplicator.collisionMask = LayerMask.GetMask("wall", "Player", "Water", "RigidBodyAffector", "orb", "item", "weapon", "Projectile");
		duplicator.collisionMaskNoWater = LayerMask.GetMask("wall", "Player", "RigidBodyAffector", "orb", "item", "weapon", "Projectile");
		duplicator.tripleRaycastRadius = (Fix)0.3f;
		duplicator.raycastEffectSpacing = 0.5f;
		duplicator.WaterExplosion = MatchArt.Effect();
		duplicator.WaterRing = MatchArt.Effect();
		duplicator.RaycastParticlePrefab = MatchArt.Particles();
		duplicator.OnHitParticlePrefab = MatchArt.Particles();
		duplicator.onSpawnParticlePrefab = MatchArt.Particles();
		duplicator.wallSparkParticlePrefab = ParticleChain(null, 2);
		duplicator.boulderSpeed = 10;
		duplicator.PlatformShakeDuration = (Fix)0.3f;
		duplicator.platformShake = 1;

		// A platform hit sends out a boulder of its kind; a rock ball hit a copy of the ball.
		GameObject boulder = MatchPrefabs.Object("Boulder", null, "wall");
		boulder.tag = "boulder";
		boulder.AddComponent<FixTransform>();
		boulder.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		DPhysicsRoundedRect rr = boulder.AddComponent<DPhysicsRoundedRect>();
		Serialized.Set(rr, "startExtents", new Vec2((Fix)0.5f, (Fix)0.5f));
		Serialized.Set(rr, "startRadius", (Fix)0.5f);
		rr.manuallyCallInit = true;
		boulder.AddComponent<BoplBody>().gravityScale = Fix.Zero;
		boulder.AddComponent<StickyRoundedRectangle>();
		boulder.AddComponent<ShakablePlatform>();
		Boulder rock = boulder.AddComponent<Boulder>();
		rock.hitbox = rr;
		duplicator.boulderPrefab = rock;
		duplicator.boulderSprites = ScriptableObject.CreateInstance<NamedSpriteList>();
		duplicator.boulderSprites.sprites = new List<NamedSprite> { new NamedSprite("boulder", GameAssets.BlankSprite, boulder, false) };
		GameObject ball = Body("RockCopy", "Explosion", Circle((Fix)0.9f, false));
		ball.AddComponent<Explosion>().hitBoxActiveOnlyFirstFrame = false;
		duplicator.bounceBallPrefab = ball.GetComponent<BoplBody>();
		return go;
	}

	// Pulls what is in front of it while held, grabs what comes close and throws it on release.
	static GameObject Magnet()
	{
		GameObject go = Transform("Magnet", 3, Box());
		Child("Battery", go);
		Child("Magnet", go);
		Child("MagnetTop", go);
		ParticleChain(go.transform, 1);
		MagnetGun magnet = go.AddComponent<MagnetGun>();
		magnet.animData = MatchArt.Animations(2, 4, new[] { "enter", "prepull", "idle", "exit", "battery", "magnet", "magnetTOP" });
		magnet.pullStrMultiplierCurve = MatchArt.FixedCurve(0, 1, 1, 2);
		GameObject held = MatchPrefabs.Object("HeldMagnetParticle", null, "effect");
		HeldMagnetParticle heldParticle = held.AddComponent<HeldMagnetParticle>();
		heldParticle.particle = ParticleChain(held.transform, 1);
		heldParticle.particle_child = ParticleChain(held.transform, 1);
		magnet.heldParticlePrefab = heldParticle;
		magnet.onlyPull = LayerMask.GetMask("Player", "item", "Projectile", "RigidBodyAffector", "wall");
		magnet.onlyPickup = LayerMask.GetMask("Player", "item", "Projectile", "RigidBodyAffector");
		magnet.wallmask = LayerMask.GetMask("wall");
		magnet.pickupRadius = Fix.One;
		magnet.maxLockDist = 25;
		magnet.closePullStrMul = 2;
		magnet.FastPullSqrRadius = 4;
		magnet.pullWidth = 2;
		magnet.pullStr = 1;
		magnet.playerPullStr = 1;
		magnet.projectilePullStr = 1;
		magnet.wallPullStr = 1;
		magnet.blackHolePullStr = 1;
		magnet.MachoSlimePullStr = 1;
		magnet.playerMass = 70;
		magnet.heldPosLerpFactor01 = (Fix)0.5f;
		magnet.FireForce = 1;
		magnet.FireForceMines = 20;
		magnet.FireRagdollForce = 1;
		magnet.FireBlackHoleForce = 1;
		magnet.FireRockForce = 1;
		magnet.FireMissileForce = 20;
		magnet.FireBoulderForce = 1;
		magnet.parryPushStr = 1;
		return go;
	}

	// Charges while held; on release it swipes a blade that kills whom it touches.
	static GameObject Sword()
	{
		GameObject go = Transform("Sword", 2, Box());
		Katana katana = go.AddComponent<Katana>();
		katana.animData = MatchArt.Animations(2, 4, new[] { "charge", "attack" });
		katana.localAttackOffset = new Vec2(2, Fix.Zero);
		GameObject swipe = MatchPrefabs.Object("SwordSwipe", null, "Explosion");
		swipe.AddComponent<FixTransform>();
		swipe.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		swipe.AddComponent<SpriteAnimator>();
		DPhysicsBox box = swipe.AddComponent<DPhysicsBox>();
		Serialized.Set(box, "startExtents", new Vec2((Fix)1.2f, (Fix)0.9f));
		box.manuallyCallInit = true;
		swipe.AddComponent<Explosion>().explosionAnimation = MatchArt.Animations(2, 3, new[] { "swipe" });
		Serialized.Set(katana, "swordSwipePrefab", box);
		return go;
	}

	// Becomes a platform of the player's colour, turned with the aim and sized with a cursor, then jumps off it.
	static GameObject Platform()
	{
		GameObject go = Form("Platform", 3, Circle((Fix)0.76f, false));
		PlatformTransform platform = go.AddComponent<PlatformTransform>();
		platform.animData = MatchArt.Animations(2, 4, new[] { "Anticipation", "Enter", "WidthLoop", "HeightLoop", "ToExit", "Exit" });
		platform.EjectionCurve01 = MatchArt.FixedCurve(0, 0, 1, 1);
		platform.EnterScaleAnimation = MatchArt.FixedCurve(0, 1, 1, 1);
		platform.maxSizeTime = 2;
		GameObject cursor = MatchPrefabs.Object("PlatformCursor", null, "effect");
		platform.CursorPrefab = cursor.AddComponent<FixTransform>();
		cursor.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;

		GameObject block = MatchPrefabs.Object("PlayerPlatform", null, "wall");
		block.AddComponent<FixTransform>();
		DPhysicsRoundedRect rr = block.AddComponent<DPhysicsRoundedRect>();
		Serialized.Set(rr, "startExtents", new Vec2(Fix.One, (Fix)0.5f));
		Serialized.Set(rr, "startRadius", (Fix)0.5f);
		rr.manuallyCallInit = true;
		block.AddComponent<BoplBody>().gravityScale = Fix.Zero;
		block.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		platform.platformPrefab = block.AddComponent<StickyRoundedRectangle>();
		block.AddComponent<ShakablePlatform>();
		block.AddComponent<AnimateVelocity>().suddenDeathYSpeed = MatchArt.FixedCurve(0, 0, 2, 1);
		block.AddComponent<ResizablePlatform>().RemoveAnimation = MatchArt.FixedCurve(0, 1, 1, 0);
		platform.ropeAttachmentPrefab = MatchPrefabs.Object("PlatformRopeAttachment", null, "effect").AddComponent<RopeAttachment>();
		platform.ropeAttachmentPrefab.gameObject.AddComponent<FixTransform>();
		platform.ropeAttachmentPrefab.gameObject.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		return go;
	}

	// Grabs the platform underfoot and pushes it around with the stick while held.
	static GameObject PushPlatform()
	{
		GameObject go = Transform("Push platform", 3, Box());
		go.GetComponent<Ability>().OnlyCastableOnGround = true;
		ControlPlatform control = go.AddComponent<ControlPlatform>();
		Serialized.Set(control, "animData", MatchArt.Animations(9, 4, new[] { "grabGround", "groundPositions" }));
		Serialized.Set(control, "sweatParticle", ParticleChain(go.transform, 1));
		return go;
	}

	// Plants a rocket engine on the platform underfoot that pushes the platform for a while.
	static GameObject Engine()
	{
		GameObject go = Planter("Engine");
		PlaceRocketEngine place = go.AddComponent<PlaceRocketEngine>();
		Serialized.Set(place, "plantOffset", new Vec2(Fix.One, (Fix)0.3f));
		GameObject engine = MatchPrefabs.Object("RocketEngine", null, "NonLethalTerrain");
		engine.AddComponent<FixTransform>();
		engine.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		DPhysicsBox box = engine.AddComponent<DPhysicsBox>();
		Serialized.Set(box, "startExtents", new Vec2((Fix)0.4f, (Fix)0.3f));
		box.manuallyCallInit = true;
		engine.AddComponent<BoplBody>().gravityScale = Fix.Zero;
		Child("Fire", engine).AddComponent<SpriteAnimator>();
		ParticleChain(engine.transform, 1);
		RocketEngine rocket = engine.AddComponent<RocketEngine>();
		rocket.FireData = MatchArt.Animations(2, 4, new[] { "start", "loop", "end" });
		rocket.ForceAnim = MatchArt.FixedCurve(0, 1, 2, 1);
		rocket.offset = new Vec2(Fix.Zero, -Fix.One);
		rocket.radius = (Fix)0.5f;
		rocket.smokeOnlyLayerMask = LayerMask.GetMask("Smoke");
		Serialized.Set(place, "plantablePrefab", engine);
		return go;
	}

	// Plants a spark node on the platform underfoot; two planted nodes join with a lethal lightning line.
	static GameObject SparkNode()
	{
		GameObject go = Planter("Spark node");
		PlaceSparkNode place = go.AddComponent<PlaceSparkNode>();
		Serialized.Set(place, "plantOffset", new Vec2((Fix)1.5f, (Fix)0.3f));
		GameObject node = MatchPrefabs.Object("SparkNode", null, "NonLethalTerrain");
		node.AddComponent<FixTransform>();
		node.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		Circle((Fix)0.4f, true)(node);
		node.AddComponent<BoplBody>().gravityScale = Fix.Zero;
		node.AddComponent<Explosion>().hitBoxActiveOnlyFirstFrame = false;
		SimpleSparkNode spark = node.AddComponent<SimpleSparkNode>();
		spark.LitOrbs = new[] { Child("Orb", node).GetComponent<SpriteRenderer>(), Child("Flare", node).GetComponent<SpriteRenderer>() };
		spark.OrbAnimation = Child("OrbAnimation", node).AddComponent<SpriteAnimator>();
		spark.OrbAnimationData = MatchArt.Animations(2, 4, new[] { "EnterOrb", "TransitionOrb", "LoopOrb" });
		Serialized.Set(spark, "lightningLineLength", Fix.One);
		Serialized.Set(spark, "ScaleAnim", MatchArt.Curve(0, 1, 1, 1));
		GameObject lightning = MatchPrefabs.Object("Lightning", null, "Explosion");
		lightning.tag = "ChainLightning";
		lightning.AddComponent<FixTransform>();
		lightning.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		Serialized.Set(lightning.AddComponent<DPhysicsBox>(), "startExtents", new Vec2(Fix.One, (Fix)0.2f));
		lightning.AddComponent<Explosion>().hitBoxActiveOnlyFirstFrame = false;
		lightning.AddComponent<StretchableLightning>();
		Serialized.Set(spark, "lightningPrefab", lightning);
		Serialized.Set(place, "plantablePrefab", node);
		return go;
	}

	// The planting form: a short cast on the ground that puts its object down by the feet.
	static GameObject Planter(string name)
	{
		GameObject go = Transform(name, 2, Box());
		go.GetComponent<Ability>().OnlyCastableOnGround = true;
		PlantObjectOnPlatform plant = go.AddComponent<PlantObjectOnPlatform>();
		Serialized.Set(plant, "animData", MatchArt.Animations(2, 4, new[] { "cast", "recover" }));
		Serialized.Set(plant, "dummyTeslaCoil", Child("Dummy", go).GetComponent<SpriteRenderer>());
		Serialized.Set(plant, "DummyPositions", new Vector2[0]);
		Serialized.Set(plant, "DummyRotations", new float[0]);
		Serialized.Set(plant, "ParticlePrefab", Dust());
		return go;
	}

	// Shoots a spark upwards and steers it with the aim while the button is held; it blows up on what it touches.
	static GameObject SparkShot()
	{
		GameObject go = Transform("Spark shot", 3, Box());
		SparkShot spark = go.AddComponent<SparkShot>();
		Serialized.Set(spark, "animData", MatchArt.Animations(2, 4, new[] { "enter", "enterToIdle", "idle", "idleToLeft", "idleToRight", "left", "right", "leftToIdle", "rightToIdle" }));
		Serialized.Set(spark, "projectileOffset", new Vec2(Fix.Zero, (Fix)1.5f));
		Serialized.Set(spark, "SparkPrefab", MissileItem("SparkItem").GetComponent<BoplBody>());
		spark.SparkRotationSpeed = 3;
		return go;
	}

	// The root of an instant ability: cast at the player's position; its saved call runs the component's cast method.
	static GameObject Instant(string name, Fix cooldown)
	{
		GameObject go = MatchPrefabs.Object(name, null, "ability");
		go.AddComponent<FixTransform>();
		InstantAbility ability = go.AddComponent<InstantAbility>();
		ability.SetCoolDown(cooldown);
		ability.funcOnEnter = new UnityEvent();
		return go;
	}

	static ParticleSystem PortalParticles()
	{
		ParticleSystem particles = MatchPrefabs.Object("PortalParticles", null, "effect").AddComponent<ParticleSystem>();
		particles.gameObject.AddComponent<portalIndicatorParticle>().animCurve = MatchArt.Curve(0, 1, 1, 1);
		return particles;
	}

	// The throwing form of ThrowItem2: the hands hold the item until release.
	static GameObject Thrower(string name, Fix cooldown, bool explosive)
	{
		GameObject go = Transform(name, cooldown, Box());
		Child("AimIndicator", go);
		Child("Dummy", go);
		ThrowItem2 thrower = go.AddComponent<ThrowItem2>();
		thrower.animData = MatchArt.Animations(2, 4, new[] { "gEnter", "gLoop", "gExit", "aEnter", "aLoop", "aExit" });
		thrower.aThrowPosition = new Vec2((Fix)0.6f, (Fix)0.6f);
		thrower.gThrowPosition = new Vec2((Fix)0.6f, Fix.One);
		thrower.groundedDummyPositions = new[] { new Vec2((Fix)0.6f, Fix.One) };
		thrower.airealDummyPositions = new[] { new Vec2((Fix)0.6f, (Fix)0.6f) };
		thrower.maxEffectsSpawnedFromGrenades = 10;
		thrower.isExplosiveGrenade = explosive;
		return go;
	}

	// The root of a transform ability that walks and lands on platforms (PlayerPhysics).
	static GameObject Transform(string name, Fix cooldown, System.Action<GameObject> collider)
	{
		GameObject go = Form(name, cooldown, collider);
		go.AddComponent<PlayerPhysics>();
		return go;
	}

	// The root of a transform ability: the slime becomes this object (with its own hurtbox, body
	// and death) until the component hands control back.
	static GameObject Form(string name, Fix cooldown, System.Action<GameObject> collider)
	{
		GameObject go = MatchPrefabs.Object(name, null, "Player");
		go.AddComponent<FixTransform>();
		go.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		go.AddComponent<SpriteAnimator>();
		collider(go);
		go.AddComponent<Ability>().Cooldown = cooldown;
		go.AddComponent<PlayerBody>();
		go.AddComponent<PlayerCollision>().deathEffect = MatchArt.DeathEffect();
		go.AddComponent<DestroyIfOutsideSceneBounds>().DestroyIfTooFarX = true;
		return go;
	}

	// The gun form: GunTransform aims and fires the object's IGun.
	static GameObject Gun(string name, Fix cooldown)
	{
		GameObject go = Transform(name, cooldown, Box());
		GunTransform gun = go.AddComponent<GunTransform>();
		gun.animData = MatchArt.Animations(2, 4, new[] { "gunTransform", "gunTransformLoop", "gunTransformFire" });
		gun.FirepointOffset = new Vec2((Fix)1.5f, Fix.Zero);
		return go;
	}

	static System.Action<GameObject> Box()
	{
		return go => Serialized.Set(go.AddComponent<DPhysicsBox>(), "startExtents", new Vec2((Fix)0.6f, (Fix)0.6f));
	}

	static System.Action<GameObject> Circle(Fix radius, bool manualInit)
	{
		return go =>
		{
			DPhysicsCircle circle = go.AddComponent<DPhysicsCircle>();
			Serialized.Set(circle, "startRadius", radius);
			circle.manuallyCallInit = manualInit;
		};
	}

	static GameObject Child(string name, GameObject parent)
	{
		GameObject go = MatchPrefabs.Object(name, parent == null ? null : parent.transform, "effect");
		go.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		return go;
	}

	// A physics object: a collider with a body, removed when it leaves the level.
	static GameObject Body(string name, string layer, System.Action<GameObject> collider)
	{
		GameObject go = MatchPrefabs.Object(name, null, layer);
		go.AddComponent<FixTransform>();
		go.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		collider(go);
		go.AddComponent<BoplBody>();
		go.AddComponent<DestroyIfOutsideSceneBounds>().DestroyIfTooFarX = true;
		return go;
	}

	static GameObject Item(string name, Fix radius, bool manualInit)
	{
		GameObject go = Body(name, "item", Circle(radius, manualInit));
		go.AddComponent<Item>();
		return go;
	}

	// A blast that kills whom it touches on its first frame, then plays out and goes.
	static GameObject Explosion(string name, Fix radius)
	{
		GameObject go = MatchPrefabs.Object(name, null, "Explosion");
		go.AddComponent<FixTransform>();
		go.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		go.AddComponent<SpriteAnimator>();
		Serialized.Set(go.AddComponent<DPhysicsCircle>(), "startRadius", radius);
		Explosion explosion = go.AddComponent<Explosion>();
		explosion.cameraShakeTrauma = 0.5f;
		explosion.explosionAnimation = MatchArt.Animations(3, 3, new[] { "explosion" });
		return go;
	}

	// A dust cloud: the particle system is the prefab root's child.
	static GameObject Dust()
	{
		GameObject go = MatchPrefabs.Object("Dust", null, "effect");
		ParticleChain(go.transform, 1);
		return go;
	}

	// Particle systems nested the given number of levels deep, as effects that scale or colour their children are.
	static ParticleSystem ParticleChain(Transform parent, int depth)
	{
		ParticleSystem particles = MatchPrefabs.Object("Particles", parent, "effect").AddComponent<ParticleSystem>();
		if (depth > 1)
		{
			ParticleChain(particles.transform, depth - 1);
		}
		return particles;
	}
}
