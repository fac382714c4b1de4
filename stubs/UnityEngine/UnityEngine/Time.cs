// Stand-in for the engine's UnityEngine.Time: the clock that EngineLoop.RunFrame advances.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch sinceStartup = Stopwatch.StartNew();

		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float timeSinceLevelLoad { get; internal set; }
		internal static int frameCount;

		// Nothing scales time here, so the unscaled clock is the clock.
		public static float unscaledDeltaTime => deltaTime;
		public static float unscaledTime => time;
		public static float fixedDeltaTime => 0.02f;
		public static float realtimeSinceStartup => (float)sinceStartup.Elapsed.TotalSeconds;
	}
}
