// Stand-in for the engine's UnityEngine.EventSystems.IPointerExitHandler.
namespace UnityEngine.EventSystems
{
	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}
}
