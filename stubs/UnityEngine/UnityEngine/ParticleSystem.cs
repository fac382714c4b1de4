// Stand-in for the engine's UnityEngine.ParticleSystem: settings kept as data, play state kept over Time; nothing is drawn.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		enum State
		{
			Stopped,
			Playing,
			Paused
		}

		State state;
		float playedSince;
		float elapsedBefore;

		float m_Duration = 5f;
		bool m_Loop = true;
		float m_SimulationSpeed = 1f;
		MinMaxGradient m_StartColor = Color.white;
		MinMaxCurve m_StartLifetime = 5f;
		MinMaxCurve m_StartRotation = 0f;
		MinMaxCurve m_StartSizeX = 1f;
		MinMaxCurve m_StartSizeY = 1f;
		ParticleSystemStopAction m_StopAction;
		Burst[] m_Bursts = new Burst[0];
		MinMaxCurve m_RateOverTime = 10f;
		float m_Radius = 1f;
		Vector3 m_Scale = Vector3.one;
		ParticleSystemShapeType m_ShapeType;
		Sprite m_Sprite;
		SpriteRenderer m_SpriteRenderer;
		MinMaxCurve m_OrbitalOffsetX = 0f;
		MinMaxCurve m_OrbitalOffsetY = 0f;
		MinMaxCurve m_Radial = 0f;
		MinMaxGradient m_ColorOverLifetime = Color.white;

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ShapeModule shape => new ShapeModule(this);
		public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
		public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

		public Color startColor
		{
			get => m_StartColor.color;
			set => m_StartColor = value;
		}

		float elapsed => state == State.Playing ? elapsedBefore + (Time.time - playedSince) * m_SimulationSpeed : elapsedBefore;

		// A system that does not loop is done once its last particles have lived out their lifetime.
		bool finished => !m_Loop && elapsed >= m_Duration + m_StartLifetime.constantMax;

		public bool isPlaying => state == State.Playing && !finished;
		public bool isPaused => state == State.Paused;
		public bool isStopped => state == State.Stopped || state == State.Playing && finished;

		public float time
		{
			get
			{
				float t = elapsed;
				if (m_Duration <= 0f)
				{
					return 0f;
				}
				return m_Loop ? t % m_Duration : Mathf.Min(t, m_Duration);
			}
		}

		public void Play()
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
			{
				if (p.state != State.Playing || p.finished)
				{
					if (p.state == State.Stopped || p.finished)
					{
						p.elapsedBefore = 0f;
					}
					p.playedSince = Time.time;
					p.state = State.Playing;
				}
			}
		}

		public void Pause()
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
			{
				if (p.state == State.Playing)
				{
					p.elapsedBefore = p.elapsed;
					p.state = State.Paused;
				}
			}
		}

		public void Stop()
		{
			Stop(true, ParticleSystemStopBehavior.StopEmitting);
		}

		/// <summary>
		/// stopBehavior is ignored: each chosen system is stopped at once with its time back at
		/// zero. With StopEmitting, Unity instead lets particles already emitted live out their
		/// lifetime.
		/// </summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
			{
				p.state = State.Stopped;
				p.elapsedBefore = 0f;
			}
		}

		/// <summary>
		/// Does nothing here, while Unity removes every live particle. Since no particles exist in
		/// this code, the play state is left as it was.
		/// </summary>
		public void Clear()
		{
		}

		// Jumps to the given time from the start and pauses there, as the engine does.
		public void Simulate(float t)
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
			{
				p.elapsedBefore = t;
				p.state = State.Paused;
			}
		}

		public struct MainModule
		{
			readonly ParticleSystem system;

			internal MainModule(ParticleSystem system)
			{
				this.system = system;
			}

			public float duration
			{
				get => system.m_Duration;
				// The new duration applies at once, even while playing, which shifts time and
				// finished mid-run. Unity does not accept a duration change on a playing system
				// and reports an error instead.
				set => system.m_Duration = value;
			}

			public bool loop
			{
				get => system.m_Loop;
				set => system.m_Loop = value;
			}

			public float simulationSpeed
			{
				get => system.m_SimulationSpeed;
				set
				{
					system.elapsedBefore = system.elapsed;
					system.playedSince = Time.time;
					system.m_SimulationSpeed = value;
				}
			}

			public MinMaxGradient startColor
			{
				get => system.m_StartColor;
				set => system.m_StartColor = value;
			}

			public MinMaxCurve startLifetime
			{
				get => system.m_StartLifetime;
				set => system.m_StartLifetime = value;
			}

			public MinMaxCurve startRotation
			{
				get => system.m_StartRotation;
				set => system.m_StartRotation = value;
			}

			// One size for every axis shares its value with startSizeX, as in the engine.
			public MinMaxCurve startSize
			{
				get => system.m_StartSizeX;
				set => system.m_StartSizeX = value;
			}

			public MinMaxCurve startSizeX
			{
				get => system.m_StartSizeX;
				set => system.m_StartSizeX = value;
			}

			public MinMaxCurve startSizeY
			{
				get => system.m_StartSizeY;
				set => system.m_StartSizeY = value;
			}

			public ParticleSystemStopAction stopAction
			{
				get => system.m_StopAction;
				set => system.m_StopAction = value;
			}
		}

		public struct EmissionModule
		{
			readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system)
			{
				this.system = system;
			}

			public MinMaxCurve rateOverTime
			{
				get => system.m_RateOverTime;
				set => system.m_RateOverTime = value;
			}

			public Burst GetBurst(int index)
			{
				return index < system.m_Bursts.Length ? system.m_Bursts[index] : new Burst();
			}

			// Setting past the last burst adds bursts up to the index.
			public void SetBurst(int index, Burst burst)
			{
				Burst[] bursts = new Burst[System.Math.Max(system.m_Bursts.Length, index + 1)];
				system.m_Bursts.CopyTo(bursts, 0);
				bursts[index] = burst;
				system.m_Bursts = bursts;
			}
		}

		public struct ShapeModule
		{
			readonly ParticleSystem system;

			internal ShapeModule(ParticleSystem system)
			{
				this.system = system;
			}

			public float radius
			{
				get => system.m_Radius;
				set => system.m_Radius = value;
			}

			public Vector3 scale
			{
				get => system.m_Scale;
				set => system.m_Scale = value;
			}

			public ParticleSystemShapeType shapeType
			{
				get => system.m_ShapeType;
				set => system.m_ShapeType = value;
			}

			public Sprite sprite
			{
				get => system.m_Sprite;
				set => system.m_Sprite = value;
			}

			public SpriteRenderer spriteRenderer
			{
				get => system.m_SpriteRenderer;
				set => system.m_SpriteRenderer = value;
			}
		}

		public struct VelocityOverLifetimeModule
		{
			readonly ParticleSystem system;

			internal VelocityOverLifetimeModule(ParticleSystem system)
			{
				this.system = system;
			}

			public MinMaxCurve orbitalOffsetX
			{
				get => system.m_OrbitalOffsetX;
				set => system.m_OrbitalOffsetX = value;
			}

			public MinMaxCurve orbitalOffsetY
			{
				get => system.m_OrbitalOffsetY;
				set => system.m_OrbitalOffsetY = value;
			}

			public MinMaxCurve radial
			{
				get => system.m_Radial;
				set => system.m_Radial = value;
			}
		}

		public struct ColorOverLifetimeModule
		{
			readonly ParticleSystem system;

			internal ColorOverLifetimeModule(ParticleSystem system)
			{
				this.system = system;
			}

			public MinMaxGradient color
			{
				get => system.m_ColorOverLifetime;
				set => system.m_ColorOverLifetime = value;
			}
		}

		public struct Burst
		{
			public MinMaxCurve count;
		}

		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode { get; set; }
			public float constantMin { get; set; }
			public float constantMax { get; set; }

			public float constant
			{
				get => constantMax;
				set => constantMax = value;
			}

			public MinMaxCurve(float constant)
			{
				mode = ParticleSystemCurveMode.Constant;
				constantMin = 0f;
				constantMax = constant;
			}

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		// Only color is read back: the maximum colour, as in the engine (black for a gradient).
		public struct MinMaxGradient
		{
			public Color color { get; set; }

			public MinMaxGradient(Color color)
			{
				this.color = color;
			}

			public MinMaxGradient(Color min, Color max)
			{
				color = max;
			}

			public MinMaxGradient(Gradient gradient)
			{
				color = Color.black;
			}

			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
			public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
		}
	}
}
