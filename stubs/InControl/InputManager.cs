// Stands in for InControl's InputManager, InControlManager, devices and device managers: updates the player action sets once a frame (EngineHost.BeforeUpdate) while an InControlManager is enabled.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	public static class InputManager
	{
		/// <summary>
		/// Sets are held weakly and dropped once garbage-collected, whereas in InControl a set
		/// stays attached until its Destroy is called.
		/// </summary>
		static readonly List<WeakReference<PlayerActionSet>> _sets = new List<WeakReference<PlayerActionSet>>();
		static readonly List<InputDeviceManager> _deviceManagers = new List<InputDeviceManager>();
		static readonly List<InputDevice> _devices = new List<InputDevice>();
		static Vector3 _lastMouse;
		static ulong _tick;

		internal static void Register(PlayerActionSet set) { _sets.Add(new WeakReference<PlayerActionSet>(set)); }

		internal static void Update()
		{
			_tick++;
			foreach (var manager in _deviceManagers) manager.Update(_tick, Time.deltaTime);
			var delta = Input.mousePosition - _lastMouse;
			_lastMouse = Input.mousePosition;
			_sets.RemoveAll(r => !r.TryGetTarget(out _));
			foreach (var r in _sets) if (r.TryGetTarget(out var set)) set.Update(delta);
		}

		/// <summary>
		/// Only adds the device to a list, whereas InControl also raises its device-attached event.
		/// </summary>
		public static void AttachDevice(InputDevice device) { if (!_devices.Contains(device)) _devices.Add(device); }

		public static void DetachDevice(InputDevice device) { _devices.Remove(device); }

		public static void AddDeviceManager<T>() where T : InputDeviceManager, new() { _deviceManagers.Add(new T()); }
	}

	public class InControlManager : MonoBehaviour
	{
		protected void OnEnable()
		{
			EngineHost.BeforeUpdate -= InputManager.Update;
			EngineHost.BeforeUpdate += InputManager.Update;
		}

		protected void OnDisable() { EngineHost.BeforeUpdate -= InputManager.Update; }
	}

	public class InputDevice { }

	public abstract class InputDeviceManager
	{
		protected List<InputDevice> devices = new List<InputDevice>();

		public abstract void Update(ulong updateTick, float deltaTime);

		public virtual void Destroy() { }
	}

	// An Xbox One pad slot; no pad is ever connected here.
	public class XboxOneInputDevice : InputDevice
	{
		public XboxOneInputDevice(uint joystickId) { }

		public bool IsConnected { get { return false; } }
	}

	public static class Logger
	{
		public static void LogError(string text) { Debug.LogError(text); }
	}
}
