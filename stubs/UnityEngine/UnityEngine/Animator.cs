// Stand-in for the engine's UnityEngine.Animator: it animates nothing, so the parameters set on it are not kept.
namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		public void SetBool(string name, bool value)
		{
		}
	}
}
