// Stand-in for the Input System's AxisControl: a control holding one float.
using System;

namespace UnityEngine.InputSystem.Controls
{
	public class AxisControl : InputControl
	{
		internal float m_Value;

		public override object ReadValueAsObject()
		{
			return m_Value;
		}

		public override float EvaluateMagnitude()
		{
			return Math.Abs(m_Value);
		}

		internal virtual void SetValue(float value)
		{
			if (value == m_Value)
				return;
			m_Value = value;
			OnChildChanged(this);
		}
	}
}
