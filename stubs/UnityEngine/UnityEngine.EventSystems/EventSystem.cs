// Stand-in for the engine's UnityEngine.EventSystems.EventSystem: the current system, and the mouse pointer as the engine's
// input module drives it (no selection or navigation). The pointer takes part once the mouse moves (one resting where it
// was at this system's first update points at nothing); the topmost raycast target under Mouse.current's position (its
// RectTransform.screenRect) is the one pointed at; enter and exit go to the element as the pointer moves from one to
// another, and a click when the left button goes down and up over the same element, each to the nearest handler up the
// parents.
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		GameObject pointerEnter;
		GameObject pointerPress;
		bool leftButtonWasDown;
		Vector2? restingPosition;
		bool moved;

		protected override void OnEnable()
		{
			base.OnEnable();
			if (current == null)
				current = this;
		}

		protected override void OnDisable()
		{
			if (current == this)
				current = null;
			base.OnDisable();
		}

		protected virtual void Update()
		{
			Mouse mouse = Mouse.current;
			if (mouse == null)
				return;
			Vector2 position = mouse.position.ReadValue();
			restingPosition ??= position;
			moved |= !position.Equals(restingPosition.Value);
			if (!moved)
				return;
			var eventData = new PointerEventData(this);
			GameObject hit = Raycast(position);
			GameObject enter = ExecuteEvents.GetEventHandler<IPointerEnterHandler>(hit);
			if (enter != pointerEnter)
			{
				ExecuteEvents.Execute(pointerEnter, eventData, ExecuteEvents.pointerExitHandler);
				pointerEnter = enter;
				ExecuteEvents.Execute(enter, eventData, ExecuteEvents.pointerEnterHandler);
			}
			bool down = mouse.leftButton.isPressed;
			GameObject click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
			if (down && !leftButtonWasDown)
				pointerPress = click;
			else if (!down && leftButtonWasDown && click != null && click == pointerPress)
				ExecuteEvents.Execute(click, eventData, ExecuteEvents.pointerClickHandler);
			leftButtonWasDown = down;
		}

		// The topmost raycast target under the point. The canvases are the root objects with a RectTransform, drawn in the
		// order they were made, each node before its children and children in order, so the last one hit is on top.
		// World-space text (TextMeshPro) is on no canvas.
		static GameObject Raycast(Vector2 point)
		{
			GameObject hit = null;
			foreach (GameObject go in EngineLoop.gameObjects)
			{
				if (go.transform.parent == null && go.transform is RectTransform && EngineLoop.IsLiveSceneObject(go))
					Raycast(go.transform, point, ref hit);
			}
			return hit;
		}

		static void Raycast(Transform node, Vector2 point, ref GameObject hit)
		{
			if (!node.gameObject.activeSelf)
				return;
			Graphic graphic = node.GetComponent<Graphic>();
			if (graphic != null && graphic.enabled && graphic.raycastTarget && !(graphic is TextMeshPro) && graphic.rectTransform.screenRect.Contains(point))
				hit = node.gameObject;
			foreach (Transform child in node.children)
				Raycast(child, point, ref hit);
		}
	}
}
