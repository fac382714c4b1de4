// Stand-in for the Input System's Vector2Control: a two-axis control read as a Vector2.
using System;

namespace UnityEngine.InputSystem.Controls
{
	public class Vector2Control : InputControl
	{
		public AxisControl x { get; }
		public AxisControl y { get; }

		public Vector2Control()
		{
			x = AddChild<AxisControl>("x");
			y = AddChild<AxisControl>("y");
		}

		public Vector2 ReadValue()
		{
			return new Vector2(x.m_Value, y.m_Value);
		}

		public override object ReadValueAsObject()
		{
			return ReadValue();
		}

		public override float EvaluateMagnitude()
		{
			return (float)Math.Sqrt(x.m_Value * x.m_Value + y.m_Value * y.m_Value);
		}
	}
}
