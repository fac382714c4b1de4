// Stand-in for the Input System's InputDevice: the root of a control tree, added with InputSystem.AddDevice.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
	public class InputDevice : InputControl
	{
		List<InputControl> m_AllControls;

		public InputDevice()
		{
			device = this;
		}

		public int deviceId { get; internal set; }

		public IReadOnlyList<InputControl> allControls
		{
			get
			{
				if (m_AllControls == null)
				{
					m_AllControls = new List<InputControl>();
					Collect(this, m_AllControls);
				}
				return m_AllControls;
			}
		}

		public override object ReadValueAsObject()
		{
			return null;
		}

		public override float EvaluateMagnitude()
		{
			return 0;
		}

		// Whether a binding's "<Layout>" names this device's type or one of its bases.
		internal bool IsLayout(string layout)
		{
			for (System.Type type = GetType(); type != typeof(InputControl); type = type.BaseType)
			{
				if (string.Equals(type.Name, layout, System.StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		internal virtual void OnAdded()
		{
			MakeCurrent();
		}

		// Makes this the device that its type's `current` returns; done when it is added and when it is used.
		internal virtual void MakeCurrent()
		{
		}

		internal virtual void OnRemoved()
		{
		}

		static void Collect(InputControl control, List<InputControl> list)
		{
			foreach (InputControl child in control.m_Children)
			{
				list.Add(child);
				Collect(child, list);
			}
		}
	}
}
