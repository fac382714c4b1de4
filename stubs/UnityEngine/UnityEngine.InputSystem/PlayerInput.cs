// Stand-in for the Input System's PlayerInput: one player's action map, limited to the devices paired with it; each action callback calls "On" + action name on the components of its GameObject.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.InputSystem
{
	public class PlayerInput : MonoBehaviour, ISerializationCallbackReceiver
	{
		static readonly List<PlayerInput> s_Enabled = new List<PlayerInput>();
		static readonly Dictionary<(Type, string, Type), MethodInfo> s_Methods = new Dictionary<(Type, string, Type), MethodInfo>();
		internal static string s_PendingScheme;
		internal static InputDevice[] s_PendingDevices;
		static InputActionMap s_MapBeingCopied;

		InputActionMap m_Map;
		[NonSerialized]
		readonly List<InputDevice> m_Devices = new List<InputDevice>();
		[NonSerialized]
		internal PlayerInputManager m_JoinedThrough;
		[NonSerialized]
		bool m_Live;

		// Set by the launcher when it builds the player's object; instances made from a shared map get their own copy.
		public InputActionMap currentActionMap
		{
			get => m_Map;
			set
			{
				DeactivateInput();
				m_Map = value;
				TakeMap();
				if (m_Live)
					ActivateInput();
			}
		}

		[field: NonSerialized]
		public string currentControlScheme { get; private set; }
		public bool neverAutoSwitchControlSchemes { get; set; }
		public IReadOnlyList<InputDevice> devices => m_Devices;

		public void ActivateInput()
		{
			if (m_Map != null)
				m_Map.Enable();
		}

		public void DeactivateInput()
		{
			if (m_Map != null)
				m_Map.Disable();
		}

		// Pairs the player with exactly these devices.
		public void SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
		{
			Pair(controlScheme, devices);
			Send(gameObject, "OnControlsChanged", this);
		}

		void OnEnable()
		{
			m_Live = true;
			TakeMap();
			s_Enabled.Add(this);
			if (s_PendingScheme != null)
				Pair(s_PendingScheme, s_PendingDevices);
			else if (m_Devices.Count == 0)
				PairUnusedDevices();
			ActivateInput();
		}

		void OnDisable()
		{
			m_Live = false;
			DeactivateInput();
			s_Enabled.Remove(this);
			if (m_JoinedThrough != null)
				m_JoinedThrough.OnPlayerLeft(this);
			m_JoinedThrough = null;
		}

		// Instantiate hands a copy the original's map; the copy takes its own clone of it when enabled.
		void ISerializationCallbackReceiver.OnBeforeSerialize()
		{
			s_MapBeingCopied = m_Map;
		}

		void ISerializationCallbackReceiver.OnAfterDeserialize()
		{
			m_Map = s_MapBeingCopied;
			s_MapBeingCopied = null;
		}

		internal static bool IsPaired(InputDevice device)
		{
			return s_Enabled.Exists(p => p.m_Devices.Contains(device));
		}

		internal void OnActionTriggered(InputAction.CallbackContext context)
		{
			Send(gameObject, "On" + context.action.name, context);
		}

		// Calls the method of that name taking the argument (or nothing) on every MonoBehaviour of the object.
		internal static void Send(GameObject target, string method, object argument)
		{
			foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
			{
				MethodInfo info = FindMethod(behaviour.GetType(), method, argument.GetType());
				if (info == null)
					continue;
				try
				{
					info.Invoke(behaviour, info.GetParameters().Length == 0 ? null : new[] { argument });
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException);
				}
			}
		}

		static MethodInfo FindMethod(Type type, string name, Type argumentType)
		{
			var key = (type, name, argumentType);
			if (s_Methods.TryGetValue(key, out MethodInfo found))
				return found;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethod(name, flags, null, new[] { argumentType }, null) ?? t.GetMethod(name, flags, null, Type.EmptyTypes, null);
			s_Methods[key] = found;
			return found;
		}

		void TakeMap()
		{
			if (m_Map == null || m_Map.m_Owner == this)
				return;
			if (m_Map.m_Owner != null)
				m_Map = m_Map.Clone();
			m_Map.m_Owner = this;
			m_Map.devices = m_Devices.ToArray();
		}

		void Pair(string controlScheme, InputDevice[] devices)
		{
			m_Devices.Clear();
			foreach (InputDevice device in devices)
			{
				if (device != null)
					m_Devices.Add(device);
			}
			currentControlScheme = controlScheme;
			if (m_Map != null)
				m_Map.devices = m_Devices.ToArray();
		}

		// With no devices given, the player takes the keyboard and mouse if no other player has them, else the first free gamepad.
		void PairUnusedDevices()
		{
			if (Keyboard.current != null && !IsPaired(Keyboard.current))
			{
				Pair("KeyboardAndMouse", new InputDevice[] { Keyboard.current, Mouse.current });
				return;
			}
			foreach (Gamepad gamepad in Gamepad.all)
			{
				if (!IsPaired(gamepad))
				{
					Pair("GamePad", new InputDevice[] { gamepad });
					return;
				}
			}
		}
	}
}
