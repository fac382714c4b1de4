// Stand-in for the Input System's InputActionMap: a named set of actions, optionally limited to some devices.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
	public sealed class InputActionMap
	{
		readonly List<InputAction> m_Actions = new List<InputAction>();
		IReadOnlyList<InputDevice> m_Devices;
		internal PlayerInput m_Owner;

		public InputActionMap(string name = null)
		{
			this.name = name;
		}

		public string name { get; }
		public IReadOnlyList<InputAction> actions => m_Actions;

		// Null means every device.
		public IReadOnlyList<InputDevice> devices
		{
			get => m_Devices;
			set
			{
				m_Devices = value;
				InputSystem.s_BindingVersion++;
			}
		}

		public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
		{
			var action = new InputAction(name, type, binding);
			action.actionMap = this;
			m_Actions.Add(action);
			return action;
		}

		public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
		{
			InputAction action = m_Actions.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
			if (action == null && throwIfNotFound)
				throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + name + "'");
			return action;
		}

		public void Enable()
		{
			foreach (InputAction action in m_Actions)
				action.Enable();
		}

		public void Disable()
		{
			foreach (InputAction action in m_Actions)
				action.Disable();
		}

		public InputActionMap Clone()
		{
			var clone = new InputActionMap(name);
			foreach (InputAction action in m_Actions)
			{
				InputAction copy = action.Clone();
				copy.actionMap = clone;
				clone.m_Actions.Add(copy);
			}
			return clone;
		}

		internal void OnActionTriggered(InputAction.CallbackContext context)
		{
			if (m_Owner != null)
				m_Owner.OnActionTriggered(context);
		}
	}
}
