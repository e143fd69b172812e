// Stands in for UView's AbstractView: a view's create/show/hide lifecycle, driven by its ViewController.
using System;
using UnityEngine;

namespace UView
{
	/// <summary>
	/// OnCreate runs once, then OnShowStart(data); the view calls OnShowComplete when shown (the default does it at
	/// once). Closing runs OnHideStart; the view calls OnHideComplete when hidden (the default does it at once), after
	/// which DestroyView removes it. Completion calls made in the wrong state are ignored.
	/// </summary>
	public abstract class AbstractView : MonoBehaviour
	{
		protected ViewController _controller;

		public ViewState state { get; private set; }

		internal ViewDisplayMode displayMode;

		internal void Create(ViewController controller, ViewDisplayMode mode)
		{
			_controller = controller;
			displayMode = mode;
			state = ViewState.Created;
			OnCreate();
		}

		internal void Show(object data)
		{
			Debug.Log("[UView] show " + GetType().Name + " (" + displayMode + ")");
			state = ViewState.Showing;
			OnShowStart(data);
		}

		internal void Hide()
		{
			if (state == ViewState.Hiding || state == ViewState.Hidden) return;
			Debug.Log("[UView] close " + GetType().Name + " (" + displayMode + ")");
			state = ViewState.Hiding;
			OnHideStart();
		}

		protected virtual void OnCreate() { }

		protected virtual void OnShowStart(object data) { OnShowComplete(); }

		protected virtual void OnShowComplete()
		{
			if (state != ViewState.Showing) return;
			state = ViewState.Active;
			_controller.RaiseShowComplete(this);
		}

		protected virtual void OnHideStart() { OnHideComplete(); }

		protected virtual void OnHideComplete()
		{
			if (state != ViewState.Hiding) return;
			state = ViewState.Hidden;
			_controller.RaiseHideComplete(this);
			DestroyView();
		}

		public virtual void DestroyView() { Destroy(gameObject); }

		protected void OpenOverlay<T>(object data = null, AbstractView parent = null) where T : AbstractView { _controller.OpenOverlay<T>(data, parent); }

		protected void CloseOverlay<T>() where T : AbstractView { _controller.CloseOverlay<T>(); }

		protected void CloseOverlay(AbstractView view) { _controller.CloseOverlay(view); }

		protected void ChangeLocation<T>(object data) where T : AbstractView { _controller.ChangeLocation(typeof(T), data); }

		protected void ChangeLocation(Type location, object data) { _controller.ChangeLocation(location, data); }
	}
}
