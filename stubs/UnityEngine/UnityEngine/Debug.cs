// Stand-in for the engine's UnityEngine.Debug: messages go to EngineLoop.Log, one per call; drawing is a no-op.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			EngineLoop.Log(message?.ToString() ?? "Null");
		}

		public static void LogWarning(object message)
		{
			EngineLoop.Log("Warning: " + (message?.ToString() ?? "Null"));
		}

		public static void LogError(object message)
		{
			EngineLoop.Log("Error: " + (message?.ToString() ?? "Null"));
		}

		public static void LogException(Exception exception)
		{
			EngineLoop.Log("Exception: " + exception);
		}

		public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args)
		{
			string message = string.Format(format, args);
			switch (logType)
			{
				case LogType.Log:
					Log(message);
					break;
				case LogType.Warning:
					LogWarning(message);
					break;
				default:
					LogError(message);
					break;
			}
		}

		/// <summary>
		/// Draws nothing here; Unity draws the line in the Scene view and keeps it for duration
		/// seconds.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f)
		{
		}
	}
}
