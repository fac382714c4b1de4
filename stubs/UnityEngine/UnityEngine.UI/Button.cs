// Stand-in for the engine's UnityEngine.UI.Button: a submit or a pointer click (which ExecuteEvents sends only while it is
// active and enabled) invokes onClick.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, ISubmitHandler, IPointerClickHandler
	{
		public UnityEvent onClick { get; set; } = new UnityEvent();

		public void OnSubmit(BaseEventData eventData)
		{
			onClick.Invoke();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			onClick.Invoke();
		}
	}
}
