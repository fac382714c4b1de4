/*
 * Runs a time stop cast by one player. Each sim tick advances the elapsed time, sets the global
 * player time scale from a curve, sizes the inversion sphere, fades it through ExitAlpha once the
 * duration has passed, fades the music and marks the caster's team as protected. When the elapsed
 * time passes the duration plus the last ExitAlpha key time, End restores normal time and the
 * object is destroyed. SetPlayerId must supply the caster before Init, because Init already looks
 * the caster up.
 */
using UnityEngine;

using BoplFixedMath;

public class TimeStop : MonoUpdatable, IPlayerIdHolder
{
	[SerializeField]
	private float duration = 5f;

	[SerializeField]
	private AnimationCurve InversionSphereScale;

	[SerializeField]
	private AnimationCurve TimeScale;

	[SerializeField]
	private AnimationCurve ExitAlpha;

	[SerializeField]
	private float musicFadeOutStrength = 0.2f;

	/// <summary>
	/// Stays -1 until SetPlayerId sets the caster.
	/// </summary>
	private int casterId = -1;
	private SpriteRenderer inversionSphere;
	private float secondsElapsed;

	public override void Init()
	{
		secondsElapsed = 0;

		UpdateTimeScaleProtection();

		// The shader global is 0 while the stop runs; End sets it back to 1.
		Shader.SetGlobalFloat("_Timestop01", 0f);
	}

	private void Awake()
	{
		Updater.RegisterUpdatable(this);

		inversionSphere = GetComponent<SpriteRenderer>();
	}

	public override void UpdateSim(Fix simDeltaTime)
	{
		secondsElapsed += (float) simDeltaTime;

		// Player time follows the time scale curve every tick while the effect lasts, and the
		// caster's team keeps moving through the protection flags.
		GameTime.PlayerTimeScale = (Fix) TimeScale.Evaluate(secondsElapsed);

		// Negative curve values are clamped, so the sphere never gets a mirrored scale.
		float scale = Mathf.Max(InversionSphereScale.Evaluate(secondsElapsed), 0);
		transform.localScale = new Vector3(scale, scale, transform.localScale.z);

		// ExitAlpha is read relative to the end of the duration; with a duration of 5, an elapsed
		// time of 6 reads the curve at 1.
		Color inverColor = new Color(inversionSphere.color.r, inversionSphere.color.g, inversionSphere.color.b, ExitAlpha.Evaluate(secondsElapsed - duration));
		inversionSphere.color = inverColor;


		AudioManager.Get().FadeOutMusicTick(musicFadeOutStrength);

		// With a duration of 5 and a last ExitAlpha key at 0.5, End runs on the first tick past
		// 5.5 seconds.
		if (secondsElapsed > duration + ExitAlpha.keys[ExitAlpha.keys.Length - 1].time)
		{
			End();
			Updater.DestroyFix(gameObject);
		}
		else
		{
			UpdateTimeScaleProtection();
		}
	}

	private void UpdateTimeScaleProtection()
	{
		var players = PlayerHandler.Get().PlayerList();
		var player = PlayerHandler.Get().GetPlayer(casterId);

		for (var i = 0; i < players.Count; i++)
		{
			var teamId = players[i].Team;
			// Every player on the caster's team is protected, the caster included; all others are
			// not.
			players[i].isProtectedFromTimeStop = teamId == player.Team;
		}
	}

	public void End()
	{
		// After the game has ended this returns at once, leaving protection flags, time scale and
		// the shader global as they are.
		if (GameSessionHandler.HasGameEnded())
		{
			return;
		}

		var players = PlayerHandler.Get().PlayerList();

		for (var i = 0; i < players.Count ; i++)
		{
			players[i].isProtectedFromTimeStop = false;
		}

		GameTime.PlayerTimeScale = 1;

		Shader.SetGlobalFloat("_Timestop01", 1);

		AchievementHandler.RegisterTimeStopEnded(casterId);
	}

	public void SetPlayerId(int id)
	{
		casterId = id;
	}

	public int GetPlayerId()
	{
		return casterId;
	}

	public Material GetPlayerMaterial()
	{
		return PlayerHandler.Get().GetPlayer(GetPlayerId()).Color;
	}
}
