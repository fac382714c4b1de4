// Stand-in for the Input System's Pointer: a screen position and a press button.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
	public class Pointer : InputDevice
	{
		public Pointer()
		{
			position = AddChild<Vector2Control>("position");
			press = AddChild<ButtonControl>("press");
		}

		public Vector2Control position { get; }

		public ButtonControl press { get; }
	}
}
