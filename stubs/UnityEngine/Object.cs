// Stands in for UnityEngine.Object: identity, names, destruction (destroyed compares equal to null), Instantiate, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int nextId = 1;
		/// <summary>
		/// IDs count up from 1 for every object made here, whereas Unity's can also be negative;
		/// only their uniqueness carries over.
		/// </summary>
		internal int id = nextId++;
		internal bool destroyed;
		string objName = "";

		public virtual string name { get { return objName; } set { objName = value ?? ""; } }
		public int GetInstanceID() { return id; }
		public override int GetHashCode() { return id; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { Runtime.Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { Runtime.Destroy(obj, t); }
		public static void DestroyImmediate(Object obj) { Runtime.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target) { Runtime.DontDestroy(target); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Serial.Clone(original, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Serial.Clone(original, parent); }

		public static T FindObjectOfType<T>() where T : Object { foreach (var o in Runtime.FindObjects(typeof(T))) return (T)o; return null; }
		public static T[] FindObjectsOfType<T>() where T : Object { var l = new List<T>(); foreach (var o in Runtime.FindObjects(typeof(T))) l.Add((T)o); return l.ToArray(); }
	}
}
