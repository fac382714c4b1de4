using BoplFixedMath;
using UnityEngine;

/// <summary>
/// Builds the prefab of each ability table entry as the engine would load it: a GameObject named
/// after the entry with the components its code looks up, and the objects it spawns. Called by
/// GameAssets inside its prefab scope.
/// </summary>
public static class AbilityPrefabs
{
	public static GameObject Build(string abilityName)
	{
		using (EngineLoop.PrefabScope())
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
				default:
					return null;
			}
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
		dash.dashSprite = MatchArt.Sprite();
		dash.anticipationSprite = MatchArt.Sprite();
		dash.colliders = LayerMask.GetMask("wall", "Player", "Projectile", "item", "weapon");
		SpriteRenderer smear = Child("Smear", go).AddComponent<SpriteRenderer>();
		Serialized.Set(dash, "SmearFrame", smear);
		Serialized.Set(dash, "SmearFrameEffectPrefab", smear);
		return go;
	}

	// Holds a grenade in the hands, thrown on release, exploding on a player or after a while.
	static GameObject Grenade()
	{
		GameObject go = Transform("Grenade", 3, Box());
		Child("AimIndicator", go);
		Child("Dummy", go);
		ThrowItem2 thrower = go.AddComponent<ThrowItem2>();
		thrower.animData = MatchArt.Animations(2, 4, new[] { "gEnter", "gLoop", "gExit", "aEnter", "aLoop", "aExit" });
		thrower.aThrowPosition = new Vec2((Fix)0.6f, (Fix)0.6f);
		thrower.gThrowPosition = new Vec2((Fix)0.6f, Fix.One);
		thrower.groundedDummyPositions = new[] { new Vec2((Fix)0.6f, Fix.One) };
		thrower.airealDummyPositions = new[] { new Vec2((Fix)0.6f, (Fix)0.6f) };
		thrower.maxEffectsSpawnedFromGrenades = 10;
		thrower.isExplosiveGrenade = true;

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
		Serialized.Set(bow, "ArrowSpeed", (Fix)8);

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
		tunnel.AddComponent<SpriteRenderer>().sprite = MatchArt.Sprite();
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
		// The shot leaves unturned, so the rocket keeps the gun's aim instead of pushing along its own up.
		rocket.accel = Fix.Zero;
		rocket.instabilityAccel = Fix.Zero;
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
		BoplBody body = go.AddComponent<BoplBody>();
		body.bounciness = (Fix)0.8f;
		Child("Trail", go).AddComponent<SpriteRenderer>();
		go.GetComponent<Ability>().KillPlayersOnContact = true;
		BounceBall ball = go.AddComponent<BounceBall>();
		ball.maxDuration = 3;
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
		attack.AddComponent<SpriteRenderer>().sprite = MatchArt.Sprite();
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

	// The root of a transform ability: the slime becomes this object (with its own hurtbox, body
	// and death) until the component hands control back.
	static GameObject Transform(string name, Fix cooldown, System.Action<GameObject> collider)
	{
		GameObject go = MatchPrefabs.Object(name, null, "Player");
		go.AddComponent<FixTransform>();
		go.AddComponent<SpriteRenderer>().sprite = MatchArt.Sprite();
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
		go.AddComponent<SpriteRenderer>().sprite = MatchArt.Sprite();
		return go;
	}

	// A physics object: a collider with a body, removed when it leaves the level.
	static GameObject Body(string name, string layer, System.Action<GameObject> collider)
	{
		GameObject go = MatchPrefabs.Object(name, null, layer);
		go.AddComponent<FixTransform>();
		go.AddComponent<SpriteRenderer>().sprite = MatchArt.Sprite();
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
		go.AddComponent<SpriteRenderer>().sprite = MatchArt.Sprite();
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
