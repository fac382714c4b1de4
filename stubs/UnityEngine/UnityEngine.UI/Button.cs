// Stand-in for the engine's UnityEngine.UI.Button: a submit (which ExecuteEvents sends only while it is active and enabled) invokes onClick.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, ISubmitHandler
	{
		public UnityEvent onClick { get; set; } = new UnityEvent();

		public void OnSubmit(BaseEventData eventData)
		{
			onClick.Invoke();
		}
	}
}
