// Stand-in for the Input System's InputControl: one named node in a device's control tree, reached by path ("/Gamepad1/leftStick/x").
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
	public abstract class InputControl
	{
		internal readonly List<InputControl> m_Children = new List<InputControl>();
		readonly Dictionary<string, InputControl> m_ChildrenByName = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
		internal int m_ChangedInUpdate = -1;

		public string name { get; internal set; }
		public string displayName { get; internal set; }
		public InputControl parent { get; private set; }
		public InputDevice device { get; internal set; }
		public bool synthetic { get; internal set; }

		public string path => parent == null ? "/" + name : parent.path + "/" + name;

		public InputControl this[string path]
		{
			get
			{
				InputControl control = TryGetChildControl(path);
				if (control == null)
					throw new KeyNotFoundException("No control '" + path + "' under '" + this.path + "'");
				return control;
			}
		}

		public InputControl TryGetChildControl(string path)
		{
			InputControl control = this;
			foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
			{
				if (!control.m_ChildrenByName.TryGetValue(part, out control))
					return null;
			}
			return control;
		}

		public abstract object ReadValueAsObject();

		public abstract float EvaluateMagnitude();

		public bool IsActuated(float threshold = 0)
		{
			float magnitude = EvaluateMagnitude();
			return threshold == 0 ? magnitude > 0 : magnitude >= threshold;
		}

		public override string ToString()
		{
			return path;
		}

		internal T AddChild<T>(string name, params string[] aliases) where T : InputControl, new()
		{
			T child = new T();
			child.name = name;
			child.displayName = MakeDisplayName(name);
			child.parent = this;
			child.SetDevice(device);
			m_Children.Add(child);
			m_ChildrenByName[name] = child;
			foreach (string alias in aliases)
				m_ChildrenByName[alias] = child;
			return child;
		}

		void SetDevice(InputDevice owner)
		{
			device = owner;
			foreach (InputControl child in m_Children)
				child.SetDevice(owner);
		}

		// Stamps the control and its ancestors as changed in the current input update.
		internal virtual void OnChildChanged(InputControl child)
		{
			m_ChangedInUpdate = InputSystem.s_UpdateCount;
			if (parent != null)
				parent.OnChildChanged(this);
		}

		// "leftArrow" -> "Left Arrow", "a" -> "A".
		static string MakeDisplayName(string name)
		{
			var text = new System.Text.StringBuilder();
			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];
				if (i == 0)
					c = char.ToUpperInvariant(c);
				else if (char.IsUpper(c) && char.IsLower(name[i - 1]))
					text.Append(' ');
				text.Append(c);
			}
			return text.ToString();
		}
	}
}
