// Stands in for Unity's message dispatch, coroutine scheduler, Invoke timers and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		static MethodInfo Find(Type type, string name, bool withArg)
		{
			var key = new KeyValuePair<Type, string>(type, (withArg ? "1" : "0") + name);
			if (cache.TryGetValue(key, out var m)) return m;
			for (int want = withArg ? 1 : 0; want >= 0 && m == null; want--)
				for (var t = type; t != null && m == null; t = t.BaseType)
					foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == name && mi.GetParameters().Length == want && !mi.ContainsGenericParameters) { m = mi; break; }
			return cache[key] = m;
		}

		// Calls the method by name (private and inherited too); returns what it returned.
		internal static object Call(Object target, string name, object arg)
		{
			var m = Find(target.GetType(), name, arg != null);
			if (m == null) return null;
			try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		// Calls a message as Unity does: a method returning IEnumerator runs as a coroutine.
		internal static void Send(Object target, string name, object arg)
		{
			if (Call(target, name, arg) is IEnumerator e && target is MonoBehaviour mb) Coroutines.Start(mb, e);
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string method;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal object waitFor;
		internal int yieldFrame;
		internal float wakeTime;
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> running = new List<Coroutine>();

		internal static void Clear() { running.Clear(); }

		internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine) { return Start(mb, null, routine); }
		internal static Coroutine Start(MonoBehaviour mb, string method, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!mb.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = mb, method = method };
			co.stack.Push(routine);
			running.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				var top = co.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(co); return; }
				if (co.done) return; // stopped from inside itself
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) Finish(co);
					continue;
				}
				var cur = top.Current;
				co.waitFor = cur;
				co.yieldFrame = Time.frameCount;
				if (cur is IEnumerator nested) { co.stack.Push(nested); continue; }
				if (cur is WaitForSeconds ws) co.wakeTime = Time.time + ws.seconds;
				if (cur is Coroutine c && c.done) continue;
				if (cur is AsyncOperation op && op.isDone) continue;
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			co.stack.Clear();
			running.Remove(co);
		}

		static bool Ready(Coroutine co)
		{
			var w = co.waitFor;
			if (w is Coroutine c) return c.done;
			if (w is AsyncOperation op) return op.isDone;
			if (Time.frameCount <= co.yieldFrame) return false;
			if (w is WaitForSeconds) return Time.time >= co.wakeTime;
			return true;
		}

		internal static void Run()
		{
			foreach (var co in running.ToArray())
			{
				if (co.done) continue;
				// Only a destroyed owner ends a coroutine in this stub, unlike Unity, which also
				// stops an object's coroutines when that object is deactivated.
				if (co.owner.destroyed) { Finish(co); continue; }
				if (Ready(co)) Advance(co);
			}
		}

		internal static void Stop(MonoBehaviour mb, object which)
		{
			foreach (var co in running.ToArray())
				if (co.owner == mb && (co == which || (which is string s && co.method == s))) Finish(co);
		}

		internal static void StopAll(MonoBehaviour mb)
		{
			foreach (var co in running.ToArray()) if (ReferenceEquals(co.owner, mb)) Finish(co);
		}
	}

	internal static class Invokes
	{
		sealed class Entry { public MonoBehaviour mb; public string name; public float time; }
		static readonly List<Entry> entries = new List<Entry>();

		internal static void Clear() { entries.Clear(); }
		internal static void Add(MonoBehaviour mb, string name, float time) { entries.Add(new Entry { mb = mb, name = name, time = Time.time + time }); }
		internal static void Cancel(MonoBehaviour mb, string name) { entries.RemoveAll(e => ReferenceEquals(e.mb, mb) && (name == null || e.name == name)); }

		internal static void Run()
		{
			foreach (var e in entries.ToArray())
			{
				if (!entries.Contains(e) || e.time > Time.time) continue;
				if (e.mb.destroyed) { entries.Remove(e); continue; }
				entries.Remove(e);
				Messages.Send(e.mb, e.name, null);
			}
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }

		internal static void Reset() { time = deltaTime = 0f; frameCount = 0; }
		internal static void Advance(float dt) { frameCount++; deltaTime = dt; time += dt; }
	}
}
