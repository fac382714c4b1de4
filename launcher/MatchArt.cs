using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;

/// <summary>
/// Blank art and plain curves for the match's scenes and prefabs: everything that only draws is
/// a blank sprite, and every named animation a few blank frames.
/// </summary>
public static class MatchArt
{
	static GameObject effect;
	static GameObject deathEffect;
	static ParticleSystem particles;

	// A plain visual effect prefab: a sprite at a fixed-point position.
	public static GameObject Effect()
	{
		if (effect == null)
		{
			using (EngineLoop.PrefabScope())
			{
				effect = MatchPrefabs.Object("Effect", null, "effect");
				effect.AddComponent<FixTransform>();
				effect.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
			}
		}
		return effect;
	}

	// The burst a killed player leaves: anticipation, explosion with splashes, end.
	public static GameObject DeathEffect()
	{
		if (deathEffect == null)
		{
			using (EngineLoop.PrefabScope())
			{
				deathEffect = MatchPrefabs.Object("DeathEffect", null, "effect");
				deathEffect.AddComponent<FixTransform>();
				deathEffect.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
				deathEffect.AddComponent<SpriteAnimator>();
				DeathEffect2 death = deathEffect.AddComponent<DeathEffect2>();
				death.animData = Animations(2, 4, new[] { "anticipation", "start", "end" });
				death.groundSplashEffect = Effect();
				death.numberGibbs = 8;
				death.gibbMaxDistance = 4;
			}
		}
		return deathEffect;
	}

	// A particle system prefab (plays as data).
	public static ParticleSystem Particles()
	{
		if (particles == null)
		{
			using (EngineLoop.PrefabScope())
			{
				particles = MatchPrefabs.Object("Particles", null, "effect").AddComponent<ParticleSystem>();
			}
		}
		return particles;
	}

	public static Material Material()
	{
		return new Material(Shader.Find("Sprites/Default"));
	}

	// Time/value pairs.
	public static AnimationCurve Curve(params float[] keys)
	{
		Keyframe[] frames = new Keyframe[keys.Length / 2];
		for (int i = 0; i < frames.Length; i++)
		{
			frames[i] = new Keyframe(keys[2 * i], keys[2 * i + 1]);
		}
		return new AnimationCurve(frames);
	}

	// The fixed-point curve as the editor bakes it from the float one.
	public static AnimationCurveFixed FixedCurve(params float[] keys)
	{
		AnimationCurveFixed curve = new AnimationCurveFixed();
		Serialized.Set(curve, "Anim", Curve(keys));
		curve.Init();
		return curve;
	}

	/// <summary>
	/// Named animations of a few blank frames each (frameDuration ticks per frame), and velocity
	/// maps that cover every speed. Made as a loaded asset, so its lookup tables fill when the
	/// prefab scope closes.
	/// </summary>
	public static AnimationData Animations(int frames, int frameDuration, string[] names, params string[] velocityMaps)
	{
		using (EngineLoop.PrefabScope())
		{
			AnimationData data = ScriptableObject.CreateInstance<AnimationData>();
			data.defaultFrameDuration = frameDuration;
			data.animations = new Animation[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				SpriteFrame[] anim = new SpriteFrame[frames];
				for (int f = 0; f < frames; f++)
				{
					anim[f] = new SpriteFrame(GameAssets.BlankSprite, frameDuration);
				}
				data.animations[i] = new Animation(names[i], anim);
			}
			List<VAnimation> maps = new List<VAnimation>();
			foreach (string name in velocityMaps)
			{
				maps.Add(new VAnimation { name = name, animation = new[] { new VelocityFrame(GameAssets.BlankSprite, Fix.Zero, (Fix)10000), new VelocityFrame(GameAssets.BlankSprite, -(Fix)10000, Fix.Zero) } });
			}
			data.velocityAnimations = maps.ToArray();
			data.animation2Ds = new Animation2D[0];
			return data;
		}
	}
}
