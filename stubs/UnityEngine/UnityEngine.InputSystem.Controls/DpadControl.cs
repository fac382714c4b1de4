// Stand-in for the Input System's DpadControl: up/down/left/right are set; x and y are derived from them.
namespace UnityEngine.InputSystem.Controls
{
	public class DpadControl : Vector2Control
	{
		public ButtonControl up { get; }
		public ButtonControl down { get; }
		public ButtonControl left { get; }
		public ButtonControl right { get; }

		public DpadControl()
		{
			up = AddChild<ButtonControl>("up");
			down = AddChild<ButtonControl>("down");
			left = AddChild<ButtonControl>("left");
			right = AddChild<ButtonControl>("right");
			x.synthetic = y.synthetic = true;
		}

		internal override void OnChildChanged(InputControl child)
		{
			if (child != x && child != y)
			{
				x.SetValue(right.m_Value - left.m_Value);
				y.SetValue(up.m_Value - down.m_Value);
			}
			base.OnChildChanged(child);
		}
	}
}
