// Stand-in for the engine's UnityEngine.UI.Button: a submit or pointer click invokes onClick while it is active and interactable.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public UnityEvent onClick { get; set; } = new UnityEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();
		}

		void Press()
		{
			if (isActiveAndEnabled && interactable)
				onClick.Invoke();
		}
	}
}
