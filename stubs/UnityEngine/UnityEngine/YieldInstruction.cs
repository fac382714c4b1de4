// Stand-in for the engine's UnityEngine.YieldInstruction: base of what a coroutine can yield.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
