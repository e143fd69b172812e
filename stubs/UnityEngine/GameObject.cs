// Stands in for UnityEngine.GameObject: components, activity, tags, layers, Find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool fromFile;   // made from a prefab/scene file (or a blank placeholder): missing engine parts are answered blank
		internal bool isTemplate; // a loaded prefab: not in any scene, never awoken
		internal Scene sceneRef;
		Transform tr;

		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool register)
		{
			this.name = name;
			tr = new Transform();
			Attach(tr);
			if (register) Runtime.Register(this);
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy { get { return activeSelfFlag && (tr.parentRef == null || tr.parentRef.gameObject.activeInHierarchy); } }
		internal bool IsTemplate { get { return tr.root.gameObject.isTemplate; } }

		public void SetActive(bool value) { Runtime.SetActive(this, value); }

		internal void Attach(Component c) { c.go = this; components.Add(c); }

		public T AddComponent<T>() where T : Component { return (T)Runtime.AddComponent(this, typeof(T)); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return Placeholders.MissingComponent(this, type);
		}
		public Component GetComponent(string type)
		{
			foreach (var c in components) if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			// When no attached component matches, a type with this name in the assembly that
			// declares Object goes to Placeholders.MissingComponent, and only a name with no such
			// type gives null; Unity gives null whenever no attached component matches.
			var t = Array.Find(typeof(Object).Assembly.GetTypes(), x => x.Name == type || x.FullName == type);
			return t == null ? null : Placeholders.MissingComponent(this, t);
		}
		public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in components) if (c is T t && !c.destroyed) l.Add(t); return l.ToArray(); }
		public T GetComponentInChildren<T>() { var a = GetComponentsInChildren<T>(); return a.Length > 0 ? a[0] : default(T); }
		public T[] GetComponentsInChildren<T>() { var l = new List<T>(); Collect(this, l); return l.ToArray(); }
		static void Collect<T>(GameObject g, List<T> l)
		{
			if (!g.activeInHierarchy) return;
			foreach (var c in g.components) if (c is T t && !c.destroyed) l.Add(t);
			foreach (var ch in g.tr.children) Collect(ch.gameObject, l);
		}
		public T GetComponentInParent<T>()
		{
			for (var t = tr; t != null; t = t.parent)
				foreach (var c in t.gameObject.components) if (c is T r && !c.destroyed) return r;
			return default(T);
		}

		public static GameObject Find(string name) { return Runtime.FindGameObject(name); }
	}
}
