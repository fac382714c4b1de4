// Stand-in for the engine's UnityEngine.EventSystems.IPointerEnterHandler.
namespace UnityEngine.EventSystems
{
	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}
}
