// Stand-in for the engine's UnityEngine.LogType: the kinds of log message.
namespace UnityEngine
{
	public enum LogType
	{
		Warning,
		Log
	}
}
