using BoplFixedMath;
using UnityEngine;

/// <summary>
/// Builds a level scene (build index 6 + level) as the engine would load it: the physics world,
/// the platforms under the Level root, the water, the session handler with its prefabs, the
/// camera rig, the in-match exit menu and the results transition.
/// </summary>
public static class LevelScene
{
	public const int LevelCount = 3;

	// Each platform: x, y, half width, half height, corner radius, rotation (radians).
	static readonly float[][] platforms =
	{
		new[] { 0f, -3f, 13f, 1.5f, 1f, 0f, -12f, 6f, 3.5f, 0.5f, 0.5f, 0f, 12f, 6f, 3.5f, 0.5f, 0.5f, 0f },
		new[] { -11f, -2f, 7f, 1f, 1f, 0f, 11f, -2f, 7f, 1f, 1f, 0f, 0f, 6f, 3f, 0.5f, 0.5f, 0f },
		new[] { 0f, -4f, 9f, 1.2f, 1f, 0f, -15f, 2f, 3f, 0.6f, 0.5f, 0.3f, 15f, 2f, 3f, 0.6f, 0.5f, -0.3f, 0f, 7f, 4f, 0.5f, 0.5f, 0f },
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

		GameObject levelRoot = MatchPrefabs.Object("Level", null);
		float[] p = platforms[level % platforms.Length];
		for (int i = 0; i < p.Length; i += 6)
		{
			BuildPlatform(levelRoot.transform, p[i], p[i + 1], p[i + 2], p[i + 3], p[i + 4], p[i + 5]);
		}

		GameObject water = MatchPrefabs.Object("Water", null, "Water");
		SetPose(water.AddComponent<FixTransform>(), new Vec2(0, SceneBounds.WaterHeight - 5), Fix.Zero);
		Serialized.Set(water.AddComponent<DPhysicsBox>(), "startExtents", new Vec2(120, 5));
		KillZone killZone = water.AddComponent<KillZone>();
		killZone.effect = MatchArt.Effect();
		killZone.WaterHeight = (float)SceneBounds.WaterHeight;

		BuildCamera();

		GameObject fade = MatchPrefabs.Object("TransitionFade", null);
		fade.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		AlphaFade alphaFade = fade.AddComponent<AlphaFade>();
		alphaFade.fadeAnimation = MatchArt.Curve(0, 0, 0.5f, 1);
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
		handler.Level = levelRoot;
		handler.levelType = LevelType.normal;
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

		// Level objects have distinct saved numbers, as a scene saves them, in creation order.
		int number = 1;
		foreach (GameObject root in new[] { physics.gameObject, levelRoot, water, handlerObject })
		{
			foreach (MonoUpdatable updatable in root.GetComponentsInChildren<MonoUpdatable>(true))
			{
				updatable.HierarchyNumber = number++;
			}
		}
	}

	// FixTransform's saved pose: what its Awake copies into position and rotation.
	static void SetPose(FixTransform fixTrans, Vec2 position, Fix rotation)
	{
		Serialized.Set(fixTrans, "_position", position);
		Serialized.Set(fixTrans, "_rotation", rotation);
		Serialized.Set(fixTrans, "_right", new Vec2(rotation));
		Serialized.Set(fixTrans, "_up", Vec2.MulByI(new Vec2(rotation)));
		fixTrans.transform.position = (Vector3)position;
	}

	static void BuildPlatform(Transform level, float x, float y, float halfWidth, float halfHeight, float radius, float rotation)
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
	}

	static void BuildCamera()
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
	}

	static void BuildExitGameMenu()
	{
		RectTransform menu = Ui.Node("ExitGameMenu", null);
		RectTransform canvas = Ui.Node("Canvas", menu);
		ExitGameMenu exit = menu.gameObject.AddComponent<ExitGameMenu>();
		exit.canvas = canvas.gameObject;
		exit.scaleAnim = MatchArt.Curve(0, 1, 0.5f, 1.1f, 1, 1);
		exit.yesSelectedColor = Color.green;
		exit.noSelectedColor = Color.red;
		exit.leaveGameButton = Ui.Image("LeaveGame", canvas).rectTransform;
		exit.exitButton = Ui.Image("Cancel", canvas).rectTransform;
		Serialized.Set(exit, "vImage", Ui.Image("V", exit.leaveGameButton));
		Serialized.Set(exit, "vCircleImage", Ui.Image("VCircle", exit.leaveGameButton));
		Serialized.Set(exit, "xImage", Ui.Image("X", exit.exitButton));
		Serialized.Set(exit, "xCircleImage", Ui.Image("XCircle", exit.exitButton));
	}
}
