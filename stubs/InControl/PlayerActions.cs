// Stands in for InControl's player actions: bindings to keys, mouse buttons and mouse motion, read from Input once a frame (pad controls read nothing: no pad is connected).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	public enum BindingSourceType { None, DeviceBindingSource, KeyBindingSource, MouseBindingSource }

	/// <summary>
	/// Only a few keys, whereas InControl's Key enum has many more members.
	/// </summary>
	public enum Key { Escape, Space, Return, PadEnter, LeftArrow, RightArrow, UpArrow, DownArrow, A, D, E, Q, R, S, W }

	public enum Mouse { LeftButton, RightButton, PositiveX, NegativeX, PositiveY, NegativeY }

	/// <summary>
	/// Likewise only a small part of InControl's InputControlType.
	/// </summary>
	public enum InputControlType
	{
		Command, Action1, Action2, DPadUp, DPadDown, DPadLeft, DPadRight,
		LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, RightStickLeft, RightStickRight,
		LeftTrigger, RightTrigger, LeftBumper, RightBumper
	}

	public abstract class PlayerActionSet
	{
		readonly List<PlayerAction> _actions = new List<PlayerAction>();
		readonly List<PlayerOneAxisAction> _axes = new List<PlayerOneAxisAction>();

		public BindingSourceType LastInputType { get; private set; }

		protected PlayerActionSet() { InputManager.Register(this); }

		/// <summary>
		/// The name is not kept, so unlike in InControl an action cannot be looked up by it.
		/// </summary>
		protected PlayerAction CreatePlayerAction(string name)
		{
			var action = new PlayerAction();
			_actions.Add(action);
			return action;
		}

		protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction)
		{
			var axis = new PlayerOneAxisAction(negativeAction, positiveAction);
			_axes.Add(axis);
			return axis;
		}

		internal void Update(Vector3 mouseDelta)
		{
			foreach (var action in _actions)
			{
				var source = action.Update(mouseDelta);
				if (source != BindingSourceType.None) LastInputType = source;
			}
			foreach (var axis in _axes) axis.Update();
		}
	}

	public class OneAxisInputControl
	{
		bool _lastPressed;

		public float Value { get; private set; }
		public bool IsPressed { get { return Value != 0f; } }
		public bool WasPressed { get { return IsPressed && !_lastPressed; } }
		public bool WasReleased { get { return !IsPressed && _lastPressed; } }

		/// <summary>
		/// Values are stored as given, whereas InControl applies its dead zones and press threshold
		/// first.
		/// </summary>
		protected void Set(float value)
		{
			_lastPressed = IsPressed;
			Value = value;
		}
	}

	public class PlayerAction : OneAxisInputControl
	{
		struct Binding { public BindingSourceType type; public Key key; public Mouse mouse; }

		readonly List<Binding> _bindings = new List<Binding>();

		public void AddDefaultBinding(Key key) { _bindings.Add(new Binding { type = BindingSourceType.KeyBindingSource, key = key }); }
		public void AddDefaultBinding(Mouse control) { _bindings.Add(new Binding { type = BindingSourceType.MouseBindingSource, mouse = control }); }
		// A pad control never reads anything here (no pad is connected), so it never gives the action a value.
		public void AddDefaultBinding(InputControlType control) { }

		// Takes the strongest binding's value; returns the kind of binding that gave it, or None.
		internal BindingSourceType Update(Vector3 mouseDelta)
		{
			float value = 0f;
			var source = BindingSourceType.None;
			foreach (var b in _bindings)
			{
				float v = b.type == BindingSourceType.KeyBindingSource ? (Input.GetKey(KeyCodeOf(b.key)) ? 1f : 0f) : MouseValue(b.mouse, mouseDelta);
				if (v > value) { value = v; source = b.type; }
			}
			Set(value);
			return source;
		}

		static KeyCode KeyCodeOf(Key key) { return key == Key.PadEnter ? KeyCode.KeypadEnter : (KeyCode)Enum.Parse(typeof(KeyCode), key.ToString()); }

		// Mouse motion counts in whole pixels moved since the last frame, capped at 1.
		static float MouseValue(Mouse m, Vector3 d)
		{
			switch (m)
			{
				case Mouse.LeftButton: return Input.GetMouseButton(0) ? 1f : 0f;
				case Mouse.RightButton: return Input.GetMouseButton(1) ? 1f : 0f;
				case Mouse.PositiveX: return Mathf.Clamp01(d.x);
				case Mouse.NegativeX: return Mathf.Clamp01(-d.x);
				case Mouse.PositiveY: return Mathf.Clamp01(d.y);
				case Mouse.NegativeY: return Mathf.Clamp01(-d.y);
				default: return 0f;
			}
		}
	}

	public class PlayerOneAxisAction : OneAxisInputControl
	{
		readonly PlayerAction _negative, _positive;

		internal PlayerOneAxisAction(PlayerAction negativeAction, PlayerAction positiveAction)
		{
			_negative = negativeAction;
			_positive = positiveAction;
		}

		internal void Update() { Set(_positive.Value - _negative.Value); }
	}
}
