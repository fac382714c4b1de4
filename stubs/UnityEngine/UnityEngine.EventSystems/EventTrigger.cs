// Stand-in for the engine's UnityEngine.EventSystems.EventTrigger: only named by a `using static`.
namespace UnityEngine.EventSystems
{
	public class EventTrigger : MonoBehaviour
	{
	}
}
