// Stand-in for the engine's UnityEngine.EventSystems.UIBehaviour: the base of UI components, with overridable OnEnable / OnDisable.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}
	}
}
