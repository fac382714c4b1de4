// Stand-in for the Input System's Mouse: position (set through position/x and position/y), its buttons, and press following the left button.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
	public class Mouse : InputDevice
	{
		public static Mouse current { get; private set; }

		/// <summary>
		/// Unlike the Input System's Mouse, this stub has no delta or scroll controls.
		/// </summary>
		public Mouse()
		{
			position = AddChild<Vector2Control>("position");
			press = AddChild<ButtonControl>("press");
			press.synthetic = true;
			leftButton = AddChild<ButtonControl>("leftButton");
			AddChild<ButtonControl>("rightButton");
			AddChild<ButtonControl>("middleButton");
			AddChild<ButtonControl>("forwardButton");
			AddChild<ButtonControl>("backButton");
		}

		readonly ButtonControl press;

		public Vector2Control position { get; }

		public ButtonControl leftButton { get; }

		internal override void OnChildChanged(InputControl child)
		{
			if (child == leftButton)
				press.SetValue(leftButton.m_Value);
			base.OnChildChanged(child);
		}

		internal override void MakeCurrent()
		{
			current = this;
		}

		internal override void OnRemoved()
		{
			if (current == this)
				current = null;
		}
	}
}
