// Stand-in for the engine's UnityEngine.AudioSource: plays nothing, but keeps its settings and play state over unscaled time.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		enum State
		{
			Stopped,
			Playing,
			Paused
		}

		State state;
		float startedAt;
		float pausedAt;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }

		float played => state == State.Paused ? pausedAt : Mathf.Max(0f, (Time.unscaledTime - startedAt) * pitch);

		bool finished => clip == null || !loop && played >= clip.length;

		// True from Play until Stop, or until the clip has played to its end; also while a delayed start waits.
		public bool isPlaying => state == State.Playing && !finished;

		// The position in the clip, in seconds.
		public float time
		{
			get
			{
				if (state == State.Stopped || finished || clip.length <= 0f)
				{
					return 0f;
				}
				return played % clip.length;
			}
		}

		public void Play()
		{
			PlayDelayed(0f);
		}

		public void PlayDelayed(float delay)
		{
			startedAt = Time.unscaledTime + delay;
			state = State.Playing;
		}

		public void Stop()
		{
			state = State.Stopped;
		}

		public void Pause()
		{
			if (state == State.Playing)
			{
				pausedAt = played;
				state = State.Paused;
			}
		}

		public void UnPause()
		{
			if (state == State.Paused)
			{
				startedAt = Time.unscaledTime - (pitch != 0f ? pausedAt / pitch : 0f);
				state = State.Playing;
			}
		}
	}
}
