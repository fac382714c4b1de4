// Stand-in for the engine's UnityEngine.EventSystems.ExecuteEvents: calls a handler interface on the target's active components.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// In Execute a handler that throws stops the remaining handlers and the exception reaches the
	/// caller, unlike the engine, which logs each handler's exception and calls the rest.
	/// </summary>
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<ISubmitHandler> submitHandler { get; } = (handler, eventData) => handler.OnSubmit(eventData);

		public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (handler, eventData) => handler.OnPointerEnter((PointerEventData)eventData);

		public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (handler, eventData) => handler.OnPointerExit((PointerEventData)eventData);

		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (handler, eventData) => handler.OnPointerClick((PointerEventData)eventData);

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null)
				return false;
			List<T> handlers = Handlers<T>(target);
			foreach (T handler in handlers)
				functor(handler, eventData);
			return handlers.Count > 0;
		}

		// The nearest object from root up its parents that has an active handler of T, or null.
		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
			{
				if (Handlers<T>(t.gameObject).Count > 0)
					return t.gameObject;
			}
			return null;
		}

		static List<T> Handlers<T>(GameObject target)
		{
			var handlers = new List<T>();
			foreach (Component component in target.GetComponents<Component>())
			{
				if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
					handlers.Add(handler);
			}
			return handlers;
		}
	}
}
