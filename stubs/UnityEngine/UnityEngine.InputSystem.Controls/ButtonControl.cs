// Stand-in for the Input System's ButtonControl: an axis that counts as pressed from the press point (0.5) up.
namespace UnityEngine.InputSystem.Controls
{
	public class ButtonControl : AxisControl
	{
		internal const float k_PressPoint = 0.5f;

		int m_PressedInUpdate = -1;

		public bool isPressed => m_Value >= k_PressPoint;

		public bool wasPressedThisFrame => m_PressedInUpdate == InputSystem.s_UpdateCount;

		internal override void SetValue(float value)
		{
			bool wasPressed = isPressed;
			base.SetValue(value);
			if (!wasPressed && isPressed)
				m_PressedInUpdate = InputSystem.s_UpdateCount;
		}
	}
}
