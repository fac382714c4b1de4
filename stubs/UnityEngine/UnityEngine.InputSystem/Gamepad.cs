// Stand-in for the Input System's Gamepad: face buttons (aButton/bButton/xButton/yButton are aliases of south/east/west/north), shoulders, triggers, sticks, dpad, start/select; rumble does nothing.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
	/// <summary>
	/// Removing the current gamepad makes the last remaining one current, unlike the engine, which
	/// sets current to null.
	/// </summary>
	public class Gamepad : InputDevice
	{
		static readonly List<Gamepad> s_All = new List<Gamepad>();

		public static IReadOnlyList<Gamepad> all => s_All;

		public static Gamepad current { get; private set; }

		public Gamepad()
		{
			buttonSouth = AddChild<ButtonControl>("buttonSouth", "a", "aButton");
			buttonEast = AddChild<ButtonControl>("buttonEast", "b", "bButton");
			AddChild<ButtonControl>("buttonWest", "x", "xButton");
			AddChild<ButtonControl>("buttonNorth", "y", "yButton");
			AddChild<ButtonControl>("leftShoulder");
			AddChild<ButtonControl>("rightShoulder");
			AddChild<ButtonControl>("leftTrigger");
			AddChild<ButtonControl>("rightTrigger");
			startButton = AddChild<ButtonControl>("start", "startButton");
			selectButton = AddChild<ButtonControl>("select", "selectButton");
			AddChild<ButtonControl>("leftStickPress");
			AddChild<ButtonControl>("rightStickPress");
			leftStick = AddChild<StickControl>("leftStick");
			rightStick = AddChild<StickControl>("rightStick");
			dpad = AddChild<DpadControl>("dpad");
		}

		public ButtonControl buttonSouth { get; }
		public ButtonControl buttonEast { get; }
		public ButtonControl aButton => buttonSouth;
		public ButtonControl bButton => buttonEast;
		public ButtonControl startButton { get; }
		public ButtonControl selectButton { get; }
		public StickControl leftStick { get; }
		public StickControl rightStick { get; }
		public DpadControl dpad { get; }

		public void SetMotorSpeeds(float lowFrequency, float highFrequency)
		{
		}

		public void ResetHaptics()
		{
		}

		internal override void OnAdded()
		{
			s_All.Add(this);
			base.OnAdded();
		}

		internal override void MakeCurrent()
		{
			current = this;
		}

		internal override void OnRemoved()
		{
			s_All.Remove(this);
			if (current == this)
				current = s_All.Count > 0 ? s_All[s_All.Count - 1] : null;
		}
	}
}
