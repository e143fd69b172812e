// Stands in for UView's ViewController: one current location plus a stack of overlays, each view made from its prefab.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UView
{
	public enum ViewState { Created, Showing, Active, Hiding, Hidden }

	public enum ViewDisplayMode { Location, Overlay }

	public delegate void ViewControllerEvent(ViewController sender, Type view, ViewDisplayMode displayMode);

	/// <summary>
	/// Each view is made from the prefab at Resources path "Views/&lt;view type name&gt;" (e.g. "Views/OverlayMenu"),
	/// instantiated under this object, and destroyed once hidden. In Start it shows startLocation, the view type's
	/// full name (e.g. "Causality.View.ViewStartup"). A location change hides the old location and shows the new one;
	/// overlays stay open across it and stack.
	/// </summary>
	public class ViewController : MonoBehaviour
	{
		const string kViewsPath = "Views/";

		public string startLocation;

		public event ViewControllerEvent EventShowComplete;
		public event ViewControllerEvent EventHideComplete;

		readonly List<AbstractView> _overlays = new List<AbstractView>();

		public AbstractView currentLocation { get; private set; }
		public Type lastLocation { get; private set; }
		public AbstractView[] showingOverlays { get { return _overlays.ToArray(); } }

		protected void Start()
		{
			if (string.IsNullOrEmpty(startLocation)) return;
			var type = Runtime.FindType(startLocation);
			if (type == null) Debug.LogError("ViewController: unknown start location " + startLocation);
			else ChangeLocation(type, null);
		}

		public bool IsOverlayOpen<T>() where T : AbstractView { return _overlays.Exists(v => v is T); }

		// The flag's meaning is not visible from the game's one caller (which passes false); it changes nothing here.
		public void ChangeLocation<T>(object data, bool flag = false) where T : AbstractView { ChangeLocation(typeof(T), data); }

		public void ChangeLocation(Type location, object data)
		{
			var old = currentLocation;
			if (old != null)
			{
				lastLocation = old.GetType();
				old.Hide();
			}
			currentLocation = Create(location, ViewDisplayMode.Location);
			if (currentLocation != null) currentLocation.Show(data);
		}

		// A parent, when given, is closed as the new overlay opens (a menu replacing its sub-menu).
		public void OpenOverlay<T>(object data, AbstractView parent = null) where T : AbstractView
		{
			if (parent != null) CloseOverlay(parent);
			var view = Create(typeof(T), ViewDisplayMode.Overlay);
			if (view == null) return;
			_overlays.Add(view);
			view.Show(data);
		}

		public void CloseOverlay<T>() where T : AbstractView
		{
			foreach (var view in _overlays.OfType<T>().ToArray()) CloseOverlay(view);
		}

		public void CloseOverlay(AbstractView view)
		{
			if (!_overlays.Remove(view)) return;
			view.Hide();
		}

		AbstractView Create(Type type, ViewDisplayMode mode)
		{
			var prefab = Resources.Load<GameObject>(kViewsPath + type.Name);
			if (prefab == null)
			{
				Debug.LogError("ViewController: no view prefab at Resources/" + kViewsPath + type.Name);
				return null;
			}
			var view = Instantiate(prefab, transform).GetComponent(type) as AbstractView;
			view.Create(this, mode);
			return view;
		}

		internal void RaiseShowComplete(AbstractView view) { EventShowComplete?.Invoke(this, view.GetType(), view.displayMode); }

		internal void RaiseHideComplete(AbstractView view) { EventHideComplete?.Invoke(this, view.GetType(), view.displayMode); }
	}
}
