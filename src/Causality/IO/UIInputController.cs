/*
 * Turns InControl action state into UI events for whichever receiver is on top of a focus stack,
 * polling once per frame in Update. Back, confirm and directional selection go to the focused
 * receiver, and a direction fires only when its axis changes to a new nonzero value. The class
 * also tracks which kind of device was used last and shows or hides the cursor to match. When that
 * device kind changes, it notifies the focused receiver and the EventInputSourceChanged listeners.
 * Receivers join the stack with PushFocus and leave it with PopFocus.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UView;
using Causality.View;

namespace Causality.IO
{
	public class UIInputController : Singleton<UIInputController>
	{
		public delegate void UIInputControllerEvent(UIInputController sender, InputSource inputSource);
		public event UIInputControllerEvent EventInputSourceChanged;

		private InputSource _activeInputSource;
		private int _lastSelectionX;
		private int _lastSelectionY;

		private List<IUIEventReceiver> _focusStack;

		private ViewController _viewController;

		public InputSource activeInputSource { get { return _activeInputSource; } }

		public IUIEventReceiver focused { get { return (_focusStack.Count > 0 ? _focusStack[_focusStack.Count - 1] : null); } }

		public InputActions actions { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			_focusStack = new List<IUIEventReceiver>();

			_viewController = FindObjectOfType<ViewController>();

			actions = new InputActions();
			actions.SetupBindings();

			_lastSelectionX = 0;
			_lastSelectionY = 0;
			_activeInputSource = InputSource.Mouse;
		}

		protected void Update()
		{
			// In the game view one overlay counts as the baseline, so reset acts as back only when
			// more overlays than that are showing.
			int showingOverlaysOffset = _viewController.currentLocation is ViewGame ? 1 : 0;

			if (actions.back.WasReleased || (actions.reset.WasReleased && _viewController.showingOverlays.Length > showingOverlaysOffset))
			{
				if (_focusStack.Count > 0)
				{
					focused.OnBack(this);
				}
			}

			if (actions.confirm.WasReleased && _focusStack.Count > 0)
			{
				focused.OnConfirm(this);
			}

			if (_focusStack.Count > 0)
			{
				// Holding a direction does not repeat, because the stored value equals the current
				// one. X takes precedence over Y in the same frame, and any nonzero value other
				// than -1 counts as Right or Up.
				if (actions.selectXValue != 0 && actions.selectXValue != _lastSelectionX)
				{
					focused.OnSelectionChanged(this, (actions.selectXValue == -1 ? SelectDirection.Left : SelectDirection.Right));
				}
				else if (actions.selectYValue != 0 && actions.selectYValue != _lastSelectionY)
				{
					focused.OnSelectionChanged(this, (actions.selectYValue == -1 ? SelectDirection.Down : SelectDirection.Up));
				}
			}
			// These values are stored every frame, even with nothing focused, so a direction held
			// while nothing has focus does not fire when a receiver gains focus.
			_lastSelectionX = actions.selectXValue;
			_lastSelectionY = actions.selectYValue;

			if (actions.LastInputType == BindingSourceType.DeviceBindingSource && _activeInputSource != InputSource.Controller)
			{
				_activeInputSource = InputSource.Controller;
				Cursor.visible = false;
				DispatchDeviceChanged();
			}
			else if (actions.LastInputType == BindingSourceType.KeyBindingSource && _activeInputSource != InputSource.Keyboard)
			{
				_activeInputSource = InputSource.Keyboard;
				Cursor.visible = true;
				DispatchDeviceChanged();
			}
			else if (actions.LastInputType == BindingSourceType.MouseBindingSource && _activeInputSource != InputSource.Mouse)
			{
				_activeInputSource = InputSource.Mouse;
				Cursor.visible = true;
				DispatchDeviceChanged();
			}
		}

		public void DispatchDeviceChanged()
		{
			if (_focusStack.Count > 0)
			{
				focused.OnDeviceChanged(this);
			}

			if (EventInputSourceChanged != null)
			{
				EventInputSourceChanged(this, activeInputSource);
			}
		}

		public void PushFocus(IUIEventReceiver view)
		{
			_focusStack.Add(view);
		}

		/// <summary>
		/// Removes the view from wherever it sits in the stack, not only from the top.
		/// </summary>
		public void PopFocus(IUIEventReceiver view)
		{
			if (_focusStack.Contains(view))
			{
				_focusStack.Remove(view);
			}
		}

		/// <summary>
		/// Forgets the last axis values so that a direction still being held fires again on the
		/// next Update.
		/// </summary>
		public void Reset()
		{
			_lastSelectionX = 0;
			_lastSelectionY = 0;
		}

	}
}
