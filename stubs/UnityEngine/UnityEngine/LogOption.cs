// Stand-in for the engine's UnityEngine.LogOption: whether a stack trace is added; ignored here.
namespace UnityEngine
{
	public enum LogOption
	{
		NoStacktrace
	}
}
