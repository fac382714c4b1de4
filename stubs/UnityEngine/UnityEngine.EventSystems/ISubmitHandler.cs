// Stand-in for the engine's UnityEngine.EventSystems.ISubmitHandler.
namespace UnityEngine.EventSystems
{
	public interface ISubmitHandler : IEventSystemHandler
	{
		void OnSubmit(BaseEventData eventData);
	}
}
