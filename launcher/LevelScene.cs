using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;

/// <summary>
/// Builds a level scene (build index 6 + level) as the engine would load it: the physics world,
/// the platforms under the Level root, the water, the session handler with its prefabs, the
/// camera rig, the in-match exit menu and the results transition; then the level's own objects
/// (Level1: an ability spawner; Level2: platforms on a path, a crate and a bubble; Level3, a space
/// level: a resizing, an orbiting and a rotating platform) and its look (background, cameras
/// that render the trails, particles, reflections and motion map, water waves and rings).
/// </summary>
public static class LevelScene
{
	public const int LevelCount = 3;

	// The kind of each level: the third is a space level (no water, half gravity).
	static readonly LevelType[] levelTypes = { LevelType.normal, LevelType.normal, LevelType.space };

	// Each platform: x, y, half width, half height, corner radius, rotation (radians).
	static readonly float[][] platforms =
	{
		new[] { 0f, -3f, 13f, 1.5f, 1f, 0f, -12f, 6f, 3.5f, 0.5f, 0.5f, 0f, 12f, 6f, 3.5f, 0.5f, 0.5f, 0f },
		new[] { -11f, -2f, 7f, 1f, 1f, 0f, 11f, -2f, 7f, 1f, 1f, 0f, 0f, 6f, 3f, 0.5f, 0.5f, 0f },
		new[] { 0f, -8f, 6f, 2.5f, 2.5f, 0f, -15f, 2f, 3f, 0.6f, 0.5f, 0.3f, 15f, 2f, 3f, 0.6f, 0.5f, -0.3f, 0f, 7f, 4f, 0.5f, 0.5f, 0f },
	};

	// The four team spawn points of each level, above its platforms.
	static readonly float[][] spawns =
	{
		new[] { -7f, 2f, 7f, 2f, -12f, 9f, 12f, 9f },
		new[] { -11f, 2f, 11f, 2f, 0f, 9f, -5f, 2f },
		new[] { -5f, 0f, 5f, 0f, -15f, 6f, 15f, 6f },
	};

	public static void Build(int level)
	{
		BuildSession(level, BuildWorld(level));
	}

	// The physics world, the level's platforms under the Level root, the water and the camera rig. Returns the physics,
	// Level and water objects.
	public static GameObject[] BuildWorld(int level)
	{
		DetPhysics physics = MatchPrefabs.Object("DetPhysics", null).AddComponent<DetPhysics>();
		physics.ropeGravity = 30;
		physics.ropeRelaxationIterations = 8;
		physics.ropePlayerMass01 = (Fix)0.5f;
		physics.ropeSegmentRadius = (Fix)0.2f;
		physics.playerGravity = (Fix)1.6f;
		physics.platformStretchiness = (Fix)0.5f;
		physics.maxStretchLength = 4;
		physics.groundedPlayerRopeStr = (Fix)0.3f;
		physics.maxBeamDistance = 100;
		physics.beamWidth = (Fix)0.5f;
		physics.beamWidthAnim = MatchArt.FixedCurve(0, 1, 1, 1);
		physics.beamParentOffset = (Fix)0.5f;
		physics.beamPlatformPushForce = 10;
		physics.beamBlackHolePushForce = 10;
		physics.beamRigidBodyPushFOrce = 10;
		physics.crossBeamOffset = (Fix)0.5f;
		physics.beamHitMask = LayerMask.GetMask("wall", "Player", "Projectile", "item", "RigidBodyAffector");
		AbilityPrefabs.SetBeamPrefabs(physics);

		LevelType levelType = levelTypes[level % levelTypes.Length];
		// This level's type, as its session handler sets it in Awake, so that what the build reads of it (the water height)
		// is this level's and not the one played before.
		Constants.leveltype = levelType;
		GameObject levelRoot = MatchPrefabs.Object("Level", null);
		float[] p = platforms[level % platforms.Length];
		List<GameObject> grounds = new List<GameObject>();
		for (int i = 0; i < p.Length; i += 6)
		{
			grounds.Add(BuildPlatform(levelRoot.transform, p[i], p[i + 1], p[i + 2], p[i + 3], p[i + 4], p[i + 5]));
		}

		// A space level has no water: what falls goes on to the bottom of the camera bounds.
		GameObject water = null;
		if (levelType == LevelType.normal)
		{
			water = MatchPrefabs.Object("Water", null, "Water");
			SetPose(water.AddComponent<FixTransform>(), new Vec2(0, SceneBounds.WaterHeight - 5), Fix.Zero);
			Serialized.Set(water.AddComponent<DPhysicsBox>(), "startExtents", new Vec2(120, 5));
			KillZone killZone = water.AddComponent<KillZone>();
			killZone.effect = BuildSplash();
			killZone.WaterHeight = (float)SceneBounds.WaterHeight;
			BuildWaterLook(water, grounds);
		}

		BuildCamera();
		BuildBackground(levelType);
		return new[] { physics.gameObject, levelRoot, water };
	}

	static void BuildSession(int level, GameObject[] world)
	{
		GameObject fade = MatchPrefabs.Object("TransitionFade", null);
		fade.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		AlphaFade alphaFade = fade.AddComponent<AlphaFade>();
		alphaFade.fadeAnimation = MatchArt.Curve(0, 0, 0.5f, 1);
		// While it fades in, the transition plays its start animation, then loops.
		fade.AddComponent<SpriteAnimator>();
		fade.AddComponent<AnimateTransitionLoop>().data = MatchArt.Animations(2, 4, new[] { "start", "loop" });
		fade.SetActive(false);

		GameObject handlerObject = MatchPrefabs.Object("GameSessionHandler", null);
		GameSessionHandler handler = handlerObject.AddComponent<GameSessionHandler>();
		handler.teamColors = GameAssets.TeamColors;
		handler.PlayerPrefab = MatchPrefabs.Player;
		handler.InputUpdaterPrefab = MatchPrefabs.InputUpdater;
		handler.AbilityReadyIndicators = MatchPrefabs.AbilityReadyIndicators;
		float[] s = spawns[level % spawns.Length];
		for (int i = 0; i < 4; i++)
		{
			handler.teamSpawns[i] = new Vec2((Fix)s[2 * i], (Fix)s[2 * i + 1]);
		}
		handler.playerSpawnsRoot = MatchPrefabs.Object("Players", null);
		handler.Level = world[1];
		handler.levelType = levelTypes[level % levelTypes.Length];
		handler.levelAnimationRadius = 40;
		handler.MaxRandomDelay = (Fix)0.3f;
		handler.LevelAnimationTime = Fix.One;
		handler.AnimateInOut = MatchArt.FixedCurve(0, 0, 1, 1);
		handler.AnimateOut = MatchArt.FixedCurve(0, 0, 1, 1);
		handler.transitionFade = alphaFade;
		handler.musicTrack = "level" + (level + 1);

		MatchPrefabs.Object("AchievementHandler", null).AddComponent<AchievementHandler>().abilityIcons = GameAssets.AbilityIcons;

		GameObject arrows = MatchPrefabs.Object("SceneBoundArrowController", null);
		Serialized.Set(arrows.AddComponent<SceneBoundArrowController>(), "SceneBoundArrowPrefab", MatchArt.Effect().GetComponent<SpriteRenderer>());

		BuildExitGameMenu();

		GameObject objects = MatchPrefabs.Object("LevelObjects", null);
		BuildLevelObjects(level % platforms.Length, world[1].transform, objects.transform);

		NumberUpdatables(world[0], world[1], world[2], handlerObject, objects);
	}

	// Level objects have distinct saved numbers, as a scene saves them, in creation order (a space level has no water).
	public static void NumberUpdatables(params GameObject[] roots)
	{
		int number = 1;
		foreach (GameObject root in roots)
		{
			if (root == null)
			{
				continue;
			}
			foreach (MonoUpdatable updatable in root.GetComponentsInChildren<MonoUpdatable>(true))
			{
				updatable.HierarchyNumber = number++;
			}
		}
	}

	// FixTransform's saved pose: what its Awake copies into position and rotation.
	public static void SetPose(FixTransform fixTrans, Vec2 position, Fix rotation)
	{
		Serialized.Set(fixTrans, "_position", position);
		Serialized.Set(fixTrans, "_rotation", rotation);
		Serialized.Set(fixTrans, "_right", new Vec2(rotation));
		Serialized.Set(fixTrans, "_up", Vec2.MulByI(new Vec2(rotation)));
		fixTrans.transform.position = (Vector3)position;
	}

	public static GameObject BuildPlatform(Transform level, float x, float y, float halfWidth, float halfHeight, float radius, float rotation)
	{
		GameObject go = MatchPrefabs.Object("Platform", level, "wall");
		SetPose(go.AddComponent<FixTransform>(), new Vec2((Fix)x, (Fix)y), (Fix)rotation);
		DPhysicsRoundedRect rr = go.AddComponent<DPhysicsRoundedRect>();
		Serialized.Set(rr, "startExtents", new Vec2((Fix)halfWidth, (Fix)halfHeight));
		Serialized.Set(rr, "startRadius", (Fix)radius);
		BoplBody body = go.AddComponent<BoplBody>();
		body.gravityScale = Fix.Zero;
		// Weighed as ResizablePlatform weighs a platform, so a blast or a landing barely tilts it.
		Serialized.Set(body, "mass", 10 + (Fix)0.05f * rr.PlatformArea((Fix)halfWidth, (Fix)halfHeight, (Fix)radius));
		body.momentOfInertia = rr.ApproximateMOI((Fix)halfWidth, (Fix)halfHeight, (Fix)radius);
		go.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		go.AddComponent<StickyRoundedRectangle>();
		go.AddComponent<ShakablePlatform>();
		go.AddComponent<AnimateVelocity>().suddenDeathYSpeed = MatchArt.FixedCurve(0, 0, 2, 1);
		// The look: the shader's scale, and the camera that renders the slime trail on it.
		go.AddComponent<WriteScaleToShader>();
		MatchPrefabs.Object("SlimeTrailCamera", go.transform, "effect").AddComponent<Camera>().gameObject.AddComponent<PlatformSlimeTrailCamera>();
		return go;
	}

	// The objects of each level and what moves its platforms (the Level root's platforms, in the order of the table).
	static void BuildLevelObjects(int level, Transform levelRoot, Transform parent)
	{
		GameObject[] grounds = new GameObject[levelRoot.childCount];
		for (int i = 0; i < grounds.Length; i++)
		{
			grounds[i] = levelRoot.GetChild(i).gameObject;
		}
		if (level == 0)
		{
			// An ability pickup appears over the big platform every 40 s, three times.
			GameObject spawner = MatchPrefabs.Object("AbilitySpawner", parent);
			SetPose(spawner.AddComponent<FixTransform>(), new Vec2(0, 6), Fix.Zero);
			spawner.AddComponent<AbilitySpawner>().pickupPrefab = MatchPrefabs.AbilityPickup;
		}
		else if (level == 1)
		{
			// After 30 s the two side platforms (heavy, so that the orbit force moves them at a walk) start going
			// round a loop outward; the top one goes from side to side.
			for (int side = -1; side <= 1; side += 2)
			{
				GameObject ground = grounds[side < 0 ? 0 : 1];
				Serialized.Set(ground.GetComponent<BoplBody>(), "mass", (Fix)20);
				AntiLockPlatform antiLock = ground.AddComponent<AntiLockPlatform>();
				antiLock.OrbitPath = new[] { new Vec2(11 * side, 1), new Vec2(15 * side, 1), new Vec2(15 * side, -2), new Vec2(11 * side, -2) };
			}
			AnimateGround path = grounds[2].AddComponent<AnimateGround>();
			path.PathKeys = new[] { new Vec2(-6, 6), new Vec2(6, 6) };
			path.PositionCurve = PingPong(0, 0.5f, 4, 1);

			// A crate that an explosion or a projectile breaks (arrows stuck in it drop out), bobbing up and down,
			// and a bubble that bursts at the first touch.
			GameObject crate = Drawn("Crate", parent, "wall");
			SetPose(crate.AddComponent<FixTransform>(), new Vec2(0, 12), Fix.Zero);
			Serialized.Set(crate.AddComponent<DPhysicsBox>(), "startExtents", new Vec2(1, 1));
			crate.AddComponent<destroyable>();
			crate.AddComponent<Attachable>();
			vibrate bob = crate.AddComponent<vibrate>();
			bob.Speed = 2;
			bob.amplitude = (Fix)0.5f;

			GameObject bubble = Drawn("Bubble", parent, "item");
			SetPose(bubble.AddComponent<FixTransform>(), new Vec2(0, 2), Fix.Zero);
			Serialized.Set(bubble.AddComponent<DPhysicsCircle>(), "startRadius", Fix.One);
			bubble.AddComponent<Shake>().strength = (Fix)0.05f;
			SpawnEffectOnCol burst = bubble.AddComponent<SpawnEffectOnCol>();
			burst.nonDeterministic_collisionEffect = BuildSplash();
			burst.soundEffectOnCol = "waterSplash";
		}
		else
		{
			// The middle platform breathes in height, the side ones go round a small circle, the top one
			// (grown at the start) rocks from side to side with a sign on it that stays upright.
			GameObject middle = grounds[0];
			middle.tag = "ResizablePlatform";
			middle.AddComponent<Attachable>();
			ResizablePlatform resizable = middle.AddComponent<ResizablePlatform>();
			resizable.RemoveAnimation = MatchArt.FixedCurve(0, 1, 0.5f, 0);
			AnimatePlatformSize size = middle.AddComponent<AnimatePlatformSize>();
			size.heightCurve = PingPong(0, 2.5f, 4, 4);
			size.widthCurve = MatchArt.FixedCurve(0, 6, 1, 6);
			size.radiusCurve = MatchArt.FixedCurve(0, 2.5f, 1, 2.5f);

			for (int side = 1; side <= 2; side++)
			{
				VectorFieldPlatform field = grounds[side].AddComponent<VectorFieldPlatform>();
				field.centerPoint = (Vec2)grounds[side].transform.position + new Vec2(0, -2);
				field.targetRadius = 2;
				field.orbitSpeed = 2;
				field.expandSpeed = 1;
			}

			GameObject top = grounds[3];
			top.AddComponent<GrowOnStart>().scaleUp = (Fix)1.2f;
			AnimateRotation rock = top.AddComponent<AnimateRotation>();
			rock.Rotation = PingPong(0, -0.3f, 4, 0.3f);
			GameObject sign = Drawn("Sign", top.transform);
			sign.transform.localPosition = new Vector3(0, 1.5f, 0);
			sign.AddComponent<NullifyParentRotation>();
		}
	}

	// A fixed-point curve that goes back and forth between its first and last key.
	static AnimationCurveFixed PingPong(params float[] keys)
	{
		AnimationCurveFixed curve = MatchArt.FixedCurve(keys);
		AnimationCurve anim = MatchArt.Curve(keys);
		anim.postWrapMode = WrapMode.PingPong;
		Serialized.Set(curve, "Anim", anim);
		return curve;
	}

	// The splash where something falls in the water; it goes after a second.
	static GameObject BuildSplash()
	{
		using (EngineLoop.PrefabScope())
		{
			GameObject go = Drawn("Splash", null);
			CanSelfDestruct end = go.AddComponent<CanSelfDestruct>();
			end.TimeBasedSelfDestruct = true;
			end.lifeSpan = 1;
			return go;
		}
	}

	// Waves where each platform meets the water line, and a ring on the water under the level.
	static void BuildWaterLook(GameObject water, List<GameObject> grounds)
	{
		ParticleSystem wave;
		GameObject ring;
		using (EngineLoop.PrefabScope())
		{
			wave = MatchPrefabs.Object("Wave", null, "effect").AddComponent<ParticleSystem>();
			wave.gameObject.AddComponent<ScaleParticleShape>();
			ring = Drawn("WaterRing", null);
			ring.transform.position = new Vector3(0, (float)SceneBounds.WaterHeight, 0);
			ring.AddComponent<AnimateWaveRing>().animation = MatchArt.Curve(0, 0, 2, 1);
		}
		foreach (GameObject ground in grounds)
		{
			Serialized.Set(ground.AddComponent<WaterWaves>(), "WavePrefab", wave);
		}
		water.AddComponent<SpawnWaterRing>().WaterRingPrefab = ring;
	}

	// What is drawn behind the level: a sky that fills the screen, a backdrop widened on wide screens with
	// parallax layers, decorations held at the screen's edge, on its diagonal and animated, and in space
	// planets going round.
	static void BuildBackground(LevelType levelType)
	{
		Drawn("Sky", null).AddComponent<FullScreenQuad>().followMainCamera = true;

		GameObject backdrop = MatchPrefabs.Object("Backdrop", null, "effect");
		backdrop.AddComponent<ScaleBGBasedOnScreenRes>();
		backdrop.AddComponent<HideIfLastLevel>();
		Drawn("FarLayer", backdrop.transform).AddComponent<ParallaxLayer>();
		GameObject near = Drawn("NearLayer", backdrop.transform);
		near.AddComponent<ParallaxLayer>().parallaxSpeed = 0.8f;
		near.AddComponent<ScaleBasedOnCameraWidth>();
		Drawn("Corner", backdrop.transform).AddComponent<KeepInCameraCorner>();
		Drawn("Rays", backdrop.transform).AddComponent<Diagonal>();
		SimpleSpriteAnimator clouds = Drawn("Clouds", backdrop.transform).AddComponent<SimpleSpriteAnimator>();
		clouds.animData = MatchArt.Animations(4, 8, new[] { "clouds" });
		clouds.animationToPlay = "clouds";
		clouds.autoPlay = true;

		if (levelType == LevelType.space)
		{
			OrbitItems orbit = MatchPrefabs.Object("Planets", backdrop.transform, "effect").AddComponent<OrbitItems>();
			orbit.items = new Transform[3];
			for (int i = 0; i < orbit.items.Length; i++)
			{
				orbit.items[i] = Drawn("Planet", orbit.transform).transform;
			}
			orbit.rotateItems = true;
			orbit.deltaRotation = 0.1f;
		}
	}

	// An object that only draws a blank sprite.
	static GameObject Drawn(string name, Transform parent, string layer = "effect")
	{
		GameObject go = MatchPrefabs.Object(name, parent, layer);
		go.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		return go;
	}

	public static void BuildCamera()
	{
		GameObject shake = MatchPrefabs.Object("ShakableCamera", null);
		shake.tag = "ShakableCamera";
		shake.AddComponent<ShakableCamera>().settings = GameAssets.Settings;
		GameObject cam = MatchPrefabs.Object("Main Camera", shake.transform);
		cam.tag = "MainCamera";
		cam.transform.localPosition = new Vector3(0, 0, -10);
		cam.AddComponent<Camera>().orthographicSize = 20;
		PlayerAverageCamera average = cam.AddComponent<PlayerAverageCamera>();
		average.UpdateX = true;
		average.UpdateY = true;
		PostEffectScript post = cam.AddComponent<PostEffectScript>();
		post.PPMat = MatchArt.Material();
		post.motionMapShader = Shader.Find("Motionblur");

		// The cameras that render into the shaders' textures: the slime trails over the whole arena, and the
		// motion map, the fire particles and the reflections of what the main camera sees.
		MatchPrefabs.Object("SlimeTrailCamera", null).AddComponent<Camera>().gameObject.AddComponent<SlimeTrailCamera>();
		FollowingCamera("MotionBlurCamera").AddComponent<MotionBlurCamera>();
		FollowingCamera("ParticleCamera").AddComponent<ParticleCamera>();
		FollowingCamera("ReflectionCamera").AddComponent<reflectiveCamera>();
	}

	static GameObject FollowingCamera(string name)
	{
		GameObject go = MatchPrefabs.Object(name, null);
		go.AddComponent<Camera>();
		FollowMainCamera follow = go.AddComponent<FollowMainCamera>();
		follow.followX = true;
		follow.followY = true;
		follow.mimicCameraSize = true;
		return go;
	}

	public static void BuildExitGameMenu()
	{
		RectTransform menu = Ui.Node("ExitGameMenu", null);
		RectTransform canvas = Ui.Node("Canvas", menu);
		ExitGameMenu exit = menu.gameObject.AddComponent<ExitGameMenu>();
		exit.canvas = canvas.gameObject;
		exit.scaleAnim = MatchArt.Curve(0, 1, 0.5f, 1.1f, 1, 1);
		exit.yesSelectedColor = Color.green;
		exit.noSelectedColor = Color.red;
		exit.leaveGameButton = Ui.Image("LeaveGame", canvas, null, -150, 0).rectTransform;
		exit.exitButton = Ui.Image("Cancel", canvas, null, 150, 0).rectTransform;
		Ui.Pointer(exit.leaveGameButton, exit.HoverLeaveGame, exit.LeaveGame);
		Ui.Pointer(exit.exitButton, exit.HoverCancel, exit.Close);
		Serialized.Set(exit, "vImage", Ui.Image("V", exit.leaveGameButton));
		Serialized.Set(exit, "vCircleImage", Ui.Image("VCircle", exit.leaveGameButton));
		Serialized.Set(exit, "xImage", Ui.Image("X", exit.exitButton));
		Serialized.Set(exit, "xCircleImage", Ui.Image("XCircle", exit.exitButton));
		// The event system that takes the pointer to this menu and to the results screen.
		new GameObject("EventSystem").AddComponent<MultiEventSystem>();
	}
}
