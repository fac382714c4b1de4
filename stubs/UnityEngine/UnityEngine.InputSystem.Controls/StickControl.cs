// Stand-in for the Input System's StickControl: x and y are set; up/down/left/right are buttons derived from them.
using System;

namespace UnityEngine.InputSystem.Controls
{
	/// <summary>
	/// Unlike the engine's stick, no deadzone applies: even a tiny positive y reaches up.
	/// </summary>
	public class StickControl : Vector2Control
	{
		public ButtonControl up { get; }
		public ButtonControl down { get; }
		public ButtonControl left { get; }
		public ButtonControl right { get; }

		public StickControl()
		{
			up = AddChild<ButtonControl>("up");
			down = AddChild<ButtonControl>("down");
			left = AddChild<ButtonControl>("left");
			right = AddChild<ButtonControl>("right");
			up.synthetic = down.synthetic = left.synthetic = right.synthetic = true;
		}

		internal override void OnChildChanged(InputControl child)
		{
			if (child == x || child == y)
			{
				up.SetValue(Math.Max(y.m_Value, 0));
				down.SetValue(Math.Max(-y.m_Value, 0));
				left.SetValue(Math.Max(-x.m_Value, 0));
				right.SetValue(Math.Max(x.m_Value, 0));
			}
			base.OnChildChanged(child);
		}
	}
}
