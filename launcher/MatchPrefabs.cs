/*
 * Builds the player prefab and its companions once, on first access, and hands them out through
 * four static properties. Ensure is the single builder: inside one EngineLoop.PrefabScope it makes
 * the three indicators, then the pickup, then the player that points at the pickup, then the
 * revive effect that reads the already-stored player and indicators, and last the input updater.
 * The static fields are the shared state, and only the player field decides whether a build is
 * needed. Object is the plain constructor for every piece here and for MatchArt's prefabs.
 */
using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The prefabs a level spawns from: the player (SlimeController and what it looks up), its input
/// handler with the player action map, the three ability-ready indicators and the effects a
/// player leaves behind. Built once as prefabs, again after EngineLoop.Reset.
/// </summary>
public static class MatchPrefabs
{
	/// <summary>
	/// Ensure checks only this field, so the other three are treated as filled whenever it holds a
	/// live object.
	/// </summary>
	static SlimeController player;
	static InputUpdater inputUpdater;
	static List<GameObject> indicators;
	static DynamicAbilityPickup pickup;

	/// <summary>
	/// Each getter runs Ensure first, so reading any one of the four properties builds all of them.
	/// </summary>
	public static SlimeController Player
	{
		get
		{
			Ensure();
			return player;
		}
	}

	public static InputUpdater InputUpdater
	{
		get
		{
			Ensure();
			return inputUpdater;
		}
	}

	public static List<GameObject> AbilityReadyIndicators
	{
		get
		{
			Ensure();
			return indicators;
		}
	}

	// The floating ability pickup, dropped by a dying player and spawned by a level's AbilitySpawner.
	public static DynamicAbilityPickup AbilityPickup
	{
		get
		{
			Ensure();
			return pickup;
		}
	}

	/// <summary>
	/// The build order matters. The player takes the pickup as an argument. The revive effect reads
	/// the static player and indicators fields, so both must be assigned before it is built.
	/// </summary>
	static void Ensure()
	{
		if (player != null)
		{
			return;
		}
		using (EngineLoop.PrefabScope())
		{
			indicators = new List<GameObject>();
			// Indices 0, 1 and 2 become the indicators' x offsets of -1, 0 and 1 in
			// BuildIndicator.
			for (int i = 0; i < 3; i++)
			{
				indicators.Add(BuildIndicator(i));
			}
			pickup = BuildPickup();
			player = BuildPlayer(pickup);
			// The revive effect is attached only after the player is stored, because
			// BuildReviveEffect copies the static field into emptyPlayerPrefab.
			player.GetComponent<PlayerCollision>().reviveEffectPrefab = BuildReviveEffect();
			inputUpdater = BuildInputUpdater();
		}
	}

	/// <summary>
	/// With worldPositionStays false, the child keeps its fresh zero local transform and sits on
	/// its parent's origin. A null parent leaves the object at the scene root.
	/// </summary>
	public static GameObject Object(string name, Transform parent, string layer = "Default")
	{
		GameObject go = new GameObject(name);
		go.layer = LayerMask.NameToLayer(layer);
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		return go;
	}

	static SlimeController BuildPlayer(DynamicAbilityPickup pickup)
	{
		GameObject go = Object("Player", null, "Player");
		go.AddComponent<FixTransform>();
		Serialized.Set(go.AddComponent<DPhysicsCircle>(), "startRadius", (Fix)0.76f);
		go.AddComponent<PlayerBody>();
		go.AddComponent<PlayerPhysics>();
		PlayerCollision collision = go.AddComponent<PlayerCollision>();
		collision.deathEffect = MatchArt.DeathEffect();
		SlimeController slime = go.AddComponent<SlimeController>();
		DestroyIfOutsideSceneBounds bounds = go.AddComponent<DestroyIfOutsideSceneBounds>();
		bounds.DestroyIfTooFarX = true;
		bounds.DownEffect = MatchArt.Effect();

		GameObject flip = Object("Flip", go.transform, "Player");
		flip.AddComponent<FlippingTransform>();
		GameObject sprite = Object("Sprite", flip.transform, "Player");
		sprite.tag = "PlayerSprite";
		sprite.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		sprite.AddComponent<SpriteAnimator>();

		// The slime trail under a grounded player, in its colour, its height varying along the ground.
		GameObject trail = Object("SlimeTrail", go.transform, "effect");
		trail.tag = "SlimeTrailBlob";
		trail.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		VaryScaleWithWorldPos vary = trail.AddComponent<VaryScaleWithWorldPos>();
		vary.xStrength = 0.2f;
		go.AddComponent<SlimeTrailHandler>();
		Serialized.Set(go.AddComponent<VarySlimeTrailOnLand>(), "slimeTrail", vary);

		// Twelve named animations of 3 blank frames each, 6 ticks per frame, plus one velocity map
		// named fallLeft.
		slime.animData = MatchArt.Animations(3, 6, new[] { "spawn", "idle", "run", "stop", "runTurnAround", "land", "fallLeftLoop", "ragdollFast", "ragdollSlow", "bite", "chew", "swallow" }, "fallLeft");
		// The player holds no indicators of its own; the indicator prefabs are given to the revive
		// effect instead.
		slime.AbilityReadyIndicators = new AbilityReadyIndicator[0];
		slime.abilityIconsFull = GameAssets.AbilityIcons;
		slime.abilityIconsDemo = GameAssets.AbilityIconsDemo;
		Serialized.Set(slime, "abilityPickupPrefab", pickup);
		slime.AbilityResetEffect = MatchArt.Effect();
		slime.RopeCircleCastRadius = 3;
		slime.CloseToPlayerRopeIcon = GameAssets.BlankSprite;
		slime.ReelinRopeIcon = GameAssets.BlankSprite;
		// Keys (0, 1) and (1, 0): the curve falls from 1 at time 0 to 0 at time 1.
		slime.ragDollSpeedFallOff01 = MatchArt.FixedCurve(0, 1, 1, 0);
		slime.scaleDiffBeforeNomNom = (Fix)0.5f;
		slime.scaleIncreaseOnNom = (Fix)0.01f;
		return slime;
	}

	static GameObject BuildIndicator(int index)
	{
		GameObject go = Object("AbilityReadyIndicator" + index, null, "effect");
		// For index 0, 1 and 2 this gives x = -1, 0 and 1, all at height 1.6.
		go.transform.localPosition = new Vector3(index - 1, 1.6f, 0);
		go.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		go.AddComponent<FollowTransform>();
		AbilityReadyIndicator indicator = go.AddComponent<AbilityReadyIndicator>();
		// Over 0.3 the colour curve goes from 1 to 0, and the size curve goes from 1.2 to 0.7.
		indicator.ResetColorAnimation = MatchArt.Curve(0, 1, 0.3f, 0);
		indicator.ResetSizeAnimation = MatchArt.Curve(0, 1.2f, 0.3f, 0.7f);
		indicator.ResetColor = Color.white;
		return go;
	}

	static DynamicAbilityPickup BuildPickup()
	{
		GameObject go = Object("AbilityPickup", null, "weapon");
		go.AddComponent<FixTransform>();
		DPhysicsCircle circle = go.AddComponent<DPhysicsCircle>();
		Serialized.Set(circle, "startRadius", Fix.One);
		circle.manuallyCallInit = true;
		BoplBody body = go.AddComponent<BoplBody>();
		body.gravityScale = Fix.Zero;
		body.airFriction01 = (Fix)0.97f;
		go.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		go.AddComponent<DestroyIfOutsideSceneBounds>().DestroyIfTooFarX = true;
		// Its velocity as an arrow while time is stopped.
		ForceArrow arrow = Object("ForceArrow", go.transform, "effect").AddComponent<ForceArrow>();
		arrow.rectangle = Object("Shaft", arrow.transform, "effect").AddComponent<SpriteRenderer>();
		arrow.Triangle = Object("Tip", arrow.transform, "effect").AddComponent<SpriteRenderer>();
		// Its own gravity against a lift of UpForce / height: it floats about 2 units over the ground.
		DynamicAbilityPickup pickup = go.AddComponent<DynamicAbilityPickup>();
		pickup.gravity = 4;
		pickup.UpForce = 8;
		pickup.launchForce = 10;
		pickup.abilityIcons = GameAssets.AbilityIcons;
		pickup.abilityIcons_demo = GameAssets.AbilityIconsDemo;
		// Keys (0, 0) and (1, 0) make a flat curve that stays at 0 for the whole swap.
		pickup.scaleAnimOnAbilitySwap = MatchArt.FixedCurve(0, 0, 1, 0);
		pickup.vibrationStr = (Fix)0.05f;
		pickup.vibrationDuration = (Fix)0.5f;
		return pickup;
	}

	static ReviveEffect BuildReviveEffect()
	{
		GameObject go = Object("ReviveEffect", null, "effect");
		go.AddComponent<FixTransform>();
		go.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		go.AddComponent<SpriteAnimator>();
		ReviveEffect revive = go.AddComponent<ReviveEffect>();
		Serialized.Set(revive, "animData", MatchArt.Animations(2, 4, new[] { "wisp", "shoot" }));
		revive.emptyPlayerPrefab = player;
		// ToArray copies the three indicators into a new array as the list stands now.
		revive.AbilityReadyIndicators = indicators.ToArray();
		revive.teamColors = GameAssets.TeamColors;

		// The particle is a separate root object, not a child of the revive effect; only the
		// Particle field links the two.
		GameObject particle = Object("ReviveParticle", null, "effect");
		particle.AddComponent<FixTransform>();
		particle.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		particle.AddComponent<SpriteAnimator>();
		ReviveParticle rp = particle.AddComponent<ReviveParticle>();
		Serialized.Set(rp, "spawnEffect", MatchArt.Animations(2, 4, new[] { "spawn" }));
		Serialized.Set(rp, "speed", (Fix)20);
		Serialized.Set(revive, "Particle", rp);
		return revive;
	}

	/// <summary>
	/// The player action map. Actions 1-4 have a keyboard/mouse binding at index 1, and action 4
	/// two more, as InputUpdater.Init overrides them for keyboard players.
	/// </summary>
	public static InputActionMap PlayerActionMap()
	{
		// Move's gamepad bindings are the stick at index 0 and the dpad at index 1. The single-key
		// actions W, A, S, D and AimPosition each have exactly one binding.
		InputActionMap map = new InputActionMap("Player");
		map.AddAction("Move", InputActionType.Value, "<Gamepad>/leftStick").AddBinding("<Gamepad>/dpad");
		map.AddAction("Jump", InputActionType.Button, "<Gamepad>/buttonSouth").AddBinding("<Keyboard>/space");
		map.AddAction("Ability0", InputActionType.Button, "<Gamepad>/buttonWest").AddBinding("<Mouse>/leftButton");
		map.AddAction("Ability1", InputActionType.Button, "<Gamepad>/buttonNorth").AddBinding("<Mouse>/rightButton");
		// Ability2's bindings sit at index 0 (buttonEast), 1 (leftShift), 2 (rightShoulder) and 3
		// (e). Inserting or reordering bindings here shifts the indices that InputUpdater.Init
		// overrides.
		map.AddAction("Ability2", InputActionType.Button, "<Gamepad>/buttonEast").AddBinding("<Keyboard>/leftShift").AddBinding("<Gamepad>/rightShoulder").AddBinding("<Keyboard>/e");
		map.AddAction("Start", InputActionType.Button, "<Gamepad>/start").AddBinding("<Keyboard>/enter");
		map.AddAction("Select", InputActionType.Button, "<Gamepad>/select").AddBinding("<Keyboard>/tab");
		map.AddAction("W", InputActionType.Button, "<Keyboard>/w");
		map.AddAction("A", InputActionType.Button, "<Keyboard>/a");
		map.AddAction("S", InputActionType.Button, "<Keyboard>/s");
		map.AddAction("D", InputActionType.Button, "<Keyboard>/d");
		map.AddAction("AimPosition", InputActionType.Value, "<Mouse>/position");
		return map;
	}

	static InputUpdater BuildInputUpdater()
	{
		GameObject go = Object("InputUpdater", null);
		// Each call builds a new action map, so a prefab built after a reset never shares a map
		// with an earlier one.
		go.AddComponent<PlayerInput>().currentActionMap = PlayerActionMap();
		return go.AddComponent<InputUpdater>();
	}
}
