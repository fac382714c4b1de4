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

		GameObject missile = Item("MissileItem", (Fix)0.4f, false);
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
		rocket.onHitExplosionPrefab = Explosion("MissileExplosion", 2).GetComponent<Explosion>();
		Serialized.Set(shooter, "projectilePrefab", missile.GetComponent<Item>());
		return go;
	}

	// Turns into a rock ball that bounces around and kills whom it touches.
	static GameObject Rock()
	{
		GameObject go = Transform("Rock", 3, Circle((Fix)0.9f, true));
		go.AddComponent<BoplBody>();
		Child("Trail", go).AddComponent<SpriteRenderer>();
		go.GetComponent<Ability>().KillPlayersOnContact = true;
		BounceBall ball = go.AddComponent<BounceBall>();
		ball.scaleOnEnter = MatchArt.FixedCurve(0, 1, 0.2f, 1);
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
		mine.AddComponent<Grenade>();
		Mine state = mine.AddComponent<Mine>();
		state.Light = Child("Light", mine).GetComponent<SpriteRenderer>();
		state.Igniters = LayerMask.GetMask("Explosion", "Projectile", "LethalTerrain");
		state.ScansFor = LayerMask.GetMask("Player");
		state.shakeForce = 1;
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

		GameObject gust = MatchPrefabs.Object("Gust", null, "effect");
		gust.AddComponent<FixTransform>();
		Shockwave wave = gust.AddComponent<Shockwave>();
		wave.defaultForce = 20;
		wave.platformForce = 2;
		wave.collisionMask = LayerMask.GetMask("Player", "item", "Projectile", "RigidBodyAffector", "weapon");
		wave.forceCurve01 = MatchArt.FixedCurve(0, 1, 0.1f, 0);
		wave.killAfterOnFrame = true;
		wave.isGustAbility = true;
		Serialized.Set(spell, "spell", gust);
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

	// The root of a transform ability: the slime becomes this object (with its own hurtbox, body
	// and death) until the component hands control back.
	static GameObject Transform(string name, Fix cooldown, System.Action<GameObject> collider)
	{
		GameObject go = MatchPrefabs.Object(name, null, "Player");
		go.AddComponent<FixTransform>();
		go.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		go.AddComponent<SpriteAnimator>();
		collider(go);
		go.AddComponent<Ability>().Cooldown = cooldown;
		go.AddComponent<PlayerBody>();
		go.AddComponent<PlayerPhysics>();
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
		GameObject go = MatchPrefabs.Object(name, parent.transform, "effect");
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
		MatchPrefabs.Object("Particles", go.transform, "effect").AddComponent<ParticleSystem>();
		return go;
	}
}
