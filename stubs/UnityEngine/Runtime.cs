// Stands in for Unity's native object runtime: the world's objects, activation, lifecycle messages, destruction.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal static class Runtime
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Object> pending = new List<Object>();
		static readonly List<KeyValuePair<float, Object>> timed = new List<KeyValuePair<float, Object>>();
		internal static readonly HashSet<Object> dontDestroy = new HashSet<Object>();
		internal static Scene activeScene;
		internal static Scene loadingScene;

		internal static void Reset()
		{
			// OnDestroy handlers may make new objects: repeat until the world is empty.
			for (int pass = 0; pass < 10 && objects.Count > 0; pass++)
				foreach (var g in objects.ToArray()) if (!g.destroyed && g.transform.parentRef == null) DestroyNow(g);
			foreach (var g in objects.ToArray()) MarkDestroyed(g);
			objects.Clear(); pending.Clear(); timed.Clear(); dontDestroy.Clear();
			Coroutines.Clear(); Invokes.Clear();
		}

		internal static void Register(GameObject g)
		{
			g.sceneRef = loadingScene.IsValid() ? loadingScene : activeScene;
			objects.Add(g);
		}

		internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(g => !g.destroyed).ToArray(); }

		// Components (or objects) of the type on active objects.
		internal static IEnumerable<Object> FindObjects(Type type)
		{
			foreach (var g in LiveObjects())
			{
				if (!g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) yield return g;
				foreach (var c in g.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		internal static GameObject FindGameObject(string path)
		{
			var parts = path.Split('/');
			bool rooted = path.StartsWith("/");
			var names = parts.Where(p => p.Length > 0).ToArray();
			foreach (var g in LiveObjects())
			{
				if (!g.activeInHierarchy || g.name != names[names.Length - 1]) continue;
				var t = g.transform;
				int i = names.Length - 2;
				for (; i >= 0; i--) { t = t.parentRef; if (t == null || t.gameObject.name != names[i]) break; }
				if (i < 0 && (!rooted || t.parentRef == null)) return g;
			}
			return null;
		}

		internal static Type FindType(string fullName)
		{
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
			{
				var t = a.GetType(fullName);
				if (t != null) return t;
			}
			return null;
		}

		internal static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

		// ---- lifecycle

		internal static Component NewComponent(Type type)
		{
			return (Component)Activator.CreateInstance(type, true);
		}

		// Adds what [RequireComponent] on the type asks for and the object lacks.
		internal static void AddRequired(GameObject g, Type type, bool wake)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (req != null && !g.components.Any(c => req.IsInstanceOfType(c) && !c.destroyed))
					{
						if (wake) AddComponent(g, req);
						else { AddRequired(g, req, false); g.Attach(NewComponent(req)); }
					}
		}

		internal static Component AddComponent(GameObject g, Type type)
		{
			AddRequired(g, type, true);
			var comp = NewComponent(type);
			g.Attach(comp);
			if (g.activeInHierarchy) WakeComponent(comp);
			return comp;
		}

		static void WakeComponent(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb == null || mb.destroyed || mb.go.IsTemplate) return;
			if (!mb.awoken) { mb.awoken = true; Messages.Send(mb, "Awake", null); }
			if (mb.enabledFlag && !mb.live && !mb.destroyed && mb.go.activeInHierarchy) { mb.live = true; Messages.Send(mb, "OnEnable", null); }
		}

		internal static void Wake(GameObject g)
		{
			if (g.destroyed || !g.activeInHierarchy || g.IsTemplate) return;
			foreach (var c in g.components.ToArray()) WakeComponent(c);
			foreach (var ch in g.transform.children.ToArray()) Wake(ch.gameObject);
		}

		static void Sleep(GameObject g)
		{
			foreach (var c in g.components.ToArray()) Disable(c as MonoBehaviour);
			foreach (var ch in g.transform.children.ToArray()) Sleep(ch.gameObject);
		}

		static void Disable(MonoBehaviour mb)
		{
			if (mb == null || !mb.live) return;
			mb.live = false;
			Messages.Send(mb, "OnDisable", null);
			Coroutines.StopAll(mb);
		}

		internal static void SetActive(GameObject g, bool value)
		{
			if (g.activeSelfFlag == value) return;
			bool was = g.activeInHierarchy;
			g.activeSelfFlag = value;
			bool now = g.activeInHierarchy;
			if (!was && now) Wake(g);
			else if (was && !now) Sleep(g);
		}

		internal static void SetEnabled(Behaviour b, bool value)
		{
			if (b.enabledFlag == value) return;
			b.enabledFlag = value;
			var mb = b as MonoBehaviour;
			if (mb == null || mb.go == null || !mb.go.activeInHierarchy || !mb.awoken) return;
			if (value && !mb.live) { mb.live = true; Messages.Send(mb, "OnEnable", null); }
			else if (!value && mb.live) { mb.live = false; Messages.Send(mb, "OnDisable", null); }
		}

		internal static void SetParent(Transform t, Transform p, bool worldPositionStays)
		{
			var g = t.gameObject;
			bool was = g.activeInHierarchy;
			if (p == null && t.parentRef != null) g.sceneRef = t.root.gameObject.sceneRef;
			t.Relink(p, worldPositionStays);
			bool now = g.activeInHierarchy;
			if (!was && now) Wake(g);
			else if (was && !now) Sleep(g);
		}

		internal static ScriptableObject CreateAsset(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Messages.Send(so, "Awake", null);
			Messages.Send(so, "OnEnable", null);
			return so;
		}

		internal static void DontDestroy(Object o)
		{
			var g = o as GameObject ?? (o as Component)?.gameObject;
			// A child that is passed in causes its whole root to be kept, whereas Unity only warns
			// and keeps nothing when the object is not a root.
			if (g != null) g = g.transform.root.gameObject;
			if (g != null) { g.sceneRef = SceneManager.dontDestroyScene; dontDestroy.Add(g); }
		}

		// ---- destruction

		internal static void Destroy(Object o, float delay)
		{
			if (ReferenceEquals(o, null) || o.destroyed) return;
			if (delay > 0f) timed.Add(new KeyValuePair<float, Object>(Time.time + delay, o));
			else if (!pending.Contains(o)) pending.Add(o);
		}

		internal static void FlushDestroys()
		{
			for (int i = 0; i < timed.Count; i++)
				if (timed[i].Key <= Time.time) { pending.Add(timed[i].Value); timed.RemoveAt(i--); }
			while (pending.Count > 0)
			{
				var o = pending[0];
				pending.RemoveAt(0);
				DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (ReferenceEquals(o, null) || o.destroyed) return;
			if (o is GameObject g)
			{
				if (g.activeInHierarchy) Sleep(g);
				SendDestroy(g);
				if (g.transform.parentRef != null) g.transform.parentRef.children.Remove(g.transform);
				MarkDestroyed(g);
			}
			else if (o is Component c)
			{
				// Destroying a Transform destroys its whole GameObject here, whereas Unity refuses
				// and logs an error instead.
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				var mb = c as MonoBehaviour;
				Disable(mb);
				if (mb != null && mb.awoken) Messages.Send(mb, "OnDestroy", null);
				c.destroyed = true;
				c.go.components.Remove(c);
				Stop(c);
			}
			else
			{
				if (o is ScriptableObject) { Messages.Send(o, "OnDisable", null); Messages.Send(o, "OnDestroy", null); }
				o.destroyed = true;
			}
		}

		static void SendDestroy(GameObject g)
		{
			foreach (var c in g.components.ToArray())
				if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Messages.Send(mb, "OnDestroy", null);
			foreach (var ch in g.transform.children.ToArray()) SendDestroy(ch.gameObject);
		}

		static void MarkDestroyed(GameObject g)
		{
			g.destroyed = true;
			objects.Remove(g);
			dontDestroy.Remove(g);
			foreach (var c in g.components) { c.destroyed = true; Stop(c); }
			foreach (var ch in g.transform.children) MarkDestroyed(ch.gameObject);
		}

		static void Stop(Component c)
		{
			if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invokes.Cancel(mb, null); }
		}

		// ---- the frame

		internal static void Frame()
		{
			// No FixedUpdate or physics step runs in this frame, whereas Unity sends FixedUpdate
			// zero or more times before Update.
			FlushDestroys();
			EngineHost.RaiseBeforeUpdate();
			foreach (var mb in Behaviours())
				if (!mb.started && mb.live && !mb.destroyed) { mb.started = true; Messages.Send(mb, "Start", null); }
			foreach (var mb in Behaviours()) if (mb.started && mb.live && !mb.destroyed) Messages.Send(mb, "Update", null);
			FlushDestroys();
			Invokes.Run();
			Coroutines.Run();
			FlushDestroys();
			foreach (var mb in Behaviours()) if (mb.started && mb.live && !mb.destroyed) Messages.Send(mb, "LateUpdate", null);
			EngineHost.RaiseAfterUpdate();
			FlushDestroys();
			SceneManager.RunPending();
			if (!Application.quitting) return;
			foreach (var mb in Behaviours()) if (mb.live && !mb.destroyed) Messages.Send(mb, "OnApplicationQuit", null);
			EngineHost.HasQuit = true;
		}

		static List<MonoBehaviour> Behaviours()
		{
			var l = new List<MonoBehaviour>();
			foreach (var g in objects.ToArray())
				if (!g.destroyed)
					foreach (var c in g.components) if (c is MonoBehaviour mb) l.Add(mb);
			return l;
		}
	}
}
