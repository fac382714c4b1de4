// Stand-in for the engine's UnityEngine.EventSystems.IPointerClickHandler.
namespace UnityEngine.EventSystems
{
	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
