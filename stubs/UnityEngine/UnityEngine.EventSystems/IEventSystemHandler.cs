// Stand-in for the engine's UnityEngine.EventSystems.IEventSystemHandler.
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}
}
