// Stand-in for the engine's UnityEngine.Events.UnityAction.
namespace UnityEngine.Events
{
	public delegate void UnityAction();
}
