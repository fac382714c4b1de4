// Stand-in for the Input System's InputAction: bound to control paths, it goes through started / performed / canceled in InputSystem.Update,
// raising performed and telling its map's PlayerInput of each phase.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
	public class InputAction
	{
		static readonly string[] s_CompositeParts = { "up", "down", "left", "right" };

		readonly List<InputBinding> m_Bindings = new List<InputBinding>();
		readonly List<Source> m_Sources = new List<Source>();
		readonly List<InputControl> m_Controls = new List<InputControl>();
		int m_ResolvedVersion = -1;
		InputActionPhase m_Phase = InputActionPhase.Waiting;
		InputControl m_Control;
		object m_Value;
		bool m_InitialCheck;

		public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
		{
			this.name = name;
			this.type = type;
			if (binding != null)
				AddBinding(binding);
		}

		public string name { get; }
		public InputActionType type { get; }
		public InputActionMap actionMap { get; internal set; }
		public bool enabled => InputSystem.s_EnabledActions.Contains(this);

		public IReadOnlyList<InputControl> controls
		{
			get
			{
				Resolve();
				return m_Controls;
			}
		}

		public event Action<CallbackContext> performed;

		public void Enable()
		{
			if (enabled)
				return;
			InputSystem.s_EnabledActions.Add(this);
			m_Phase = InputActionPhase.Waiting;
			// A value action reports controls already actuated when it is enabled.
			m_InitialCheck = type == InputActionType.Value;
		}

		public void Disable()
		{
			if (!enabled)
				return;
			InputSystem.s_EnabledActions.Remove(this);
			if (m_Phase != InputActionPhase.Waiting)
				Trigger(InputActionPhase.Canceled, m_Control, null, 0);
		}

		public InputAction AddBinding(string path)
		{
			m_Bindings.Add(new InputBinding { path = path });
			InputSystem.s_BindingVersion++;
			return this;
		}

		// Only the 2D vector composite, with parts "up", "down", "left" and "right".
		public CompositeSyntax AddCompositeBinding(string composite)
		{
			m_Bindings.Add(new InputBinding { name = composite, path = composite, isComposite = true });
			InputSystem.s_BindingVersion++;
			return new CompositeSyntax(this);
		}

		public void ApplyBindingOverride(int bindingIndex, InputBinding bindingOverride)
		{
			ApplyBindingOverride(bindingIndex, bindingOverride.overridePath);
		}

		public void ApplyBindingOverride(int bindingIndex, string path)
		{
			if (bindingIndex < 0 || bindingIndex >= m_Bindings.Count)
				throw new ArgumentOutOfRangeException(nameof(bindingIndex), "Action '" + name + "' has " + m_Bindings.Count + " bindings");
			InputBinding binding = m_Bindings[bindingIndex];
			binding.overridePath = path;
			m_Bindings[bindingIndex] = binding;
			InputSystem.s_BindingVersion++;
		}

		// Overrides every binding of the action that is not a composite's head.
		public void ApplyBindingOverride(string newPath)
		{
			for (int i = 0; i < m_Bindings.Count; i++)
			{
				if (!m_Bindings[i].isComposite)
					ApplyBindingOverride(i, newPath);
			}
		}

		internal InputAction Clone()
		{
			var clone = new InputAction(name, type);
			clone.m_Bindings.AddRange(m_Bindings);
			return clone;
		}

		// Raises the action's callbacks for the controls that changed in this input update.
		internal void Process()
		{
			Resolve();
			int now = InputSystem.s_UpdateCount;
			bool changed = m_InitialCheck;
			m_InitialCheck = false;
			foreach (Source source in m_Sources)
				changed |= source.Changed(now);
			if (!changed)
				return;

			// The most actuated of the bound controls drives the action.
			float bestMagnitude = -1;
			object bestValue = null;
			InputControl bestControl = null;
			foreach (Source source in m_Sources)
			{
				float magnitude = source.Read(out object value, out InputControl control);
				if (magnitude > bestMagnitude)
				{
					bestMagnitude = magnitude;
					bestValue = value;
					bestControl = control;
				}
			}
			if (bestControl == null)
				return;

			bool actuated = type == InputActionType.Button ? bestMagnitude >= ButtonControl.k_PressPoint : bestMagnitude > 0;
			if (actuated)
			{
				if (m_Phase == InputActionPhase.Waiting)
					Trigger(InputActionPhase.Started, bestControl, bestValue, bestMagnitude);
				if (m_Phase != InputActionPhase.Performed || (type == InputActionType.Value && !Equals(bestValue, m_Value)))
					Trigger(InputActionPhase.Performed, bestControl, bestValue, bestMagnitude);
			}
			else if (m_Phase != InputActionPhase.Waiting)
			{
				Trigger(InputActionPhase.Canceled, bestControl, bestValue, bestMagnitude);
			}
		}

		void Trigger(InputActionPhase phase, InputControl control, object value, float magnitude)
		{
			m_Phase = phase == InputActionPhase.Canceled ? InputActionPhase.Waiting : phase;
			m_Value = phase == InputActionPhase.Canceled ? null : value;
			m_Control = control;
			var context = new CallbackContext(this, control, value, magnitude);
			if (phase == InputActionPhase.Performed && performed != null)
			{
				foreach (Action<CallbackContext> handler in performed.GetInvocationList())
				{
					try
					{
						handler(context);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
			if (actionMap != null)
				actionMap.OnActionTriggered(context);
		}

		// Finds the controls the bindings name, on the map's devices when it has them.
		void Resolve()
		{
			if (m_ResolvedVersion == InputSystem.s_BindingVersion)
				return;
			m_ResolvedVersion = InputSystem.s_BindingVersion;
			m_Sources.Clear();
			m_Controls.Clear();
			IReadOnlyList<InputDevice> devices = actionMap != null ? actionMap.devices : null;
			Source composite = null;
			foreach (InputBinding binding in m_Bindings)
			{
				if (binding.isComposite)
				{
					composite = new Source { parts = new[] { new List<InputControl>(), new List<InputControl>(), new List<InputControl>(), new List<InputControl>() } };
					m_Sources.Add(composite);
					continue;
				}
				List<InputControl> found = InputSystem.FindControls(binding.effectivePath, devices);
				m_Controls.AddRange(found);
				int part = binding.name == null ? -1 : Array.IndexOf(s_CompositeParts, binding.name.ToLowerInvariant());
				if (binding.isPartOfComposite && composite != null && part >= 0)
					composite.parts[part].AddRange(found);
				else
					foreach (InputControl control in found)
						m_Sources.Add(new Source { control = control });
			}
		}

		// One bound control, or a 2D vector composite made of up / down / left / right part controls.
		class Source
		{
			public InputControl control;
			public List<InputControl>[] parts;

			public bool Changed(int update)
			{
				if (parts == null)
					return control.m_ChangedInUpdate == update;
				foreach (List<InputControl> part in parts)
				{
					if (part.Exists(c => c.m_ChangedInUpdate == update))
						return true;
				}
				return false;
			}

			public float Read(out object value, out InputControl active)
			{
				if (parts == null)
				{
					value = control.ReadValueAsObject();
					active = control;
					return control.EvaluateMagnitude();
				}
				var strength = new float[4];
				float strongest = 0;
				active = control;
				for (int i = 0; i < 4; i++)
				{
					foreach (InputControl part in parts[i])
					{
						// Parts count as pressed or not, and a diagonal is normalized, as the engine's default 2D vector mode does.
						float magnitude = part.EvaluateMagnitude() >= ButtonControl.k_PressPoint ? 1 : 0;
						strength[i] = Math.Max(strength[i], magnitude);
						if (magnitude > strongest || active == null)
						{
							strongest = Math.Max(strongest, magnitude);
							active = part;
						}
					}
				}
				var vector = new Vector2(strength[3] - strength[2], strength[0] - strength[1]);
				float length = vector.magnitude;
				if (length > 0)
				{
					vector /= length;
					length = 1;
				}
				control = active;
				value = vector;
				return length;
			}
		}

		public struct CompositeSyntax
		{
			readonly InputAction m_Action;

			internal CompositeSyntax(InputAction action)
			{
				m_Action = action;
			}

			public CompositeSyntax With(string name, string binding)
			{
				m_Action.m_Bindings.Add(new InputBinding { name = name, path = binding, isPartOfComposite = true });
				InputSystem.s_BindingVersion++;
				return this;
			}
		}

		public struct CallbackContext
		{
			readonly object m_Value;
			readonly float m_Magnitude;

			internal CallbackContext(InputAction action, InputControl control, object value, float magnitude)
			{
				this.action = action;
				this.control = control;
				m_Value = value;
				m_Magnitude = magnitude;
			}

			public InputAction action { get; }
			public InputControl control { get; }

			public TValue ReadValue<TValue>() where TValue : struct
			{
				// A stored value of another type fails here with InvalidCastException, where the
				// engine throws InvalidOperationException naming the types.
				return m_Value == null ? default : (TValue)m_Value;
			}

			public bool ReadValueAsButton()
			{
				return m_Magnitude >= ButtonControl.k_PressPoint;
			}
		}
	}
}
