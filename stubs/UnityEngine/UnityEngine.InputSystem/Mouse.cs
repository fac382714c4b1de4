// Stand-in for the Input System's Mouse: position (set through position/x and position/y), its buttons, and press following the left button.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
	public class Mouse : Pointer
	{
		public static Mouse current { get; private set; }

		public Mouse()
		{
			press.synthetic = true;
			leftButton = AddChild<ButtonControl>("leftButton");
			rightButton = AddChild<ButtonControl>("rightButton");
			AddChild<ButtonControl>("middleButton");
			AddChild<ButtonControl>("forwardButton");
			AddChild<ButtonControl>("backButton");
		}

		public ButtonControl leftButton { get; }
		public ButtonControl rightButton { get; }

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
