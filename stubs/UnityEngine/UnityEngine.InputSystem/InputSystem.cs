// Stand-in for the Input System's static InputSystem class: the device list, and the per-frame update that applies queued control values and runs the actions.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
	public static class InputSystem
	{
		internal static int s_UpdateCount;
		internal static int s_BindingVersion;
		internal static readonly List<InputDevice> s_Devices = new List<InputDevice>();
		internal static readonly List<InputAction> s_EnabledActions = new List<InputAction>();
		static readonly List<InputDevice> s_Disconnected = new List<InputDevice>();
		static readonly List<(AxisControl control, float value)> s_Queue = new List<(AxisControl, float)>();
		static int s_NextDeviceId = 1;

		public static float pollingFrequency { get; set; } = 60;

		public static IReadOnlyList<InputDevice> disconnectedDevices => s_Disconnected;

		// Names the device after its type, numbered from the second one on: "Gamepad", "Gamepad1", ...
		public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new()
		{
			var device = new TDevice();
			string baseName = name ?? typeof(TDevice).Name;
			device.name = baseName;
			for (int i = 1; s_Devices.Exists(d => d.name == device.name) || s_Disconnected.Exists(d => d.name == device.name); i++)
				device.name = baseName + i;
			device.displayName = device.name;
			device.deviceId = s_NextDeviceId++;
			AddDevice(device);
			return device;
		}

		// Adds a new device, or reconnects one that RemoveDevice disconnected.
		public static void AddDevice(InputDevice device)
		{
			if (s_Devices.Contains(device))
				return;
			s_Disconnected.Remove(device);
			s_Devices.Add(device);
			device.OnAdded();
			s_BindingVersion++;
		}

		// Unplugs the device: it leaves the device lists and is listed in disconnectedDevices.
		public static void RemoveDevice(InputDevice device)
		{
			if (!s_Devices.Remove(device))
				return;
			s_Disconnected.Add(device);
			device.OnRemoved();
			s_BindingVersion++;
		}

		public static InputDevice GetDevice(string nameOrLayout)
		{
			return s_Devices.Find(d => string.Equals(d.name, nameOrLayout, StringComparison.OrdinalIgnoreCase))
				?? s_Devices.Find(d => d.IsLayout(nameOrLayout));
		}

		// Stand-in only: queues a value for a button, key or axis control; it is applied at the next Update.
		public static void SetControlValue(InputControl control, float value)
		{
			if (!(control is AxisControl axis) || control.synthetic)
				throw new ArgumentException("Control " + control + " takes no value of its own; set a button, key or axis");
			s_Queue.Add((axis, value));
		}

		// Called by the stand-in frame loop at the start of every frame.
		public static void Update()
		{
			s_UpdateCount++;
			foreach (var (control, value) in s_Queue)
			{
				control.SetValue(value);
				if (s_Devices.Contains(control.device))
					control.device.MakeCurrent();
			}
			s_Queue.Clear();
			PlayerInputManager.JoinFromInput();
			foreach (InputAction action in s_EnabledActions.ToArray())
			{
				if (action.enabled)
					action.Process();
			}
		}

		// Controls on the given devices (or all) that a binding path names: "<Layout>/control/..." or "/DeviceName/control/...".
		internal static List<InputControl> FindControls(string path, IReadOnlyList<InputDevice> onDevices)
		{
			var found = new List<InputControl>();
			if (string.IsNullOrEmpty(path))
				return found;
			string trimmed = path.TrimStart('/');
			int slash = trimmed.IndexOf('/');
			string head = slash < 0 ? trimmed : trimmed.Substring(0, slash);
			string rest = slash < 0 ? "" : trimmed.Substring(slash + 1);
			foreach (InputDevice device in s_Devices)
			{
				if (onDevices != null && !System.Linq.Enumerable.Contains(onDevices, device))
					continue;
				bool match = head.StartsWith("<") ? device.IsLayout(head.Trim('<', '>')) : string.Equals(device.name, head, StringComparison.OrdinalIgnoreCase);
				InputControl control = !match ? null : rest.Length == 0 ? device : device.TryGetChildControl(rest);
				if (control != null)
					found.Add(control);
			}
			return found;
		}
	}
}
