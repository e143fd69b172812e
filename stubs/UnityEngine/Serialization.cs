// Stands in for Unity's serialization: Instantiate's deep copy, prefab/scene/asset files, blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	internal static class Serial
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Type[] bases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform) };

		// Fields Unity would keep: public or [SerializeField], of a serializable type; every field of an engine/plug-in stand-in.
		internal static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (var t = type; t != null && Array.IndexOf(bases, t) < 0 && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(Flags))
				{
					if (f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (Runtime.IsEngineType(t) || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serializable(f.FieldType))) yield return f;
				}
		}

		static bool Serializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || Runtime.IsEngineType(t)) return true;
			return !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);
		}

		internal static FieldInfo Field(Type type, string name)
		{
			return Fields(type).FirstOrDefault(f => f.Name == name);
		}

		// Like Unity's serializer, a class with no parameterless constructor is made without running one.
		internal static object New(Type t)
		{
			return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		// ---- Instantiate

		internal static Object Clone(Object original, Transform parent)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<Object, Object>();
			var srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				var copy = Placeholders.Blank(original.GetType(), original.name + "(Clone)");
				CopyFields(original, copy, map);
				return copy;
			}
			var pairs = new List<KeyValuePair<Component, Component>>();
			var root = CloneTree(srcGo, map, pairs);
			foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
			root.name = srcGo.name + "(Clone)";
			RegisterTree(root);
			if (parent != null) root.transform.Relink(parent, false);
			Runtime.Wake(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var g = new GameObject(src.name, false) { tag = src.tag, layer = src.layer, fromFile = src.fromFile };
			g.activeSelfFlag = src.activeSelfFlag;
			var st = src.transform; var t = g.transform;
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			map[src] = g; map[st] = t;
			foreach (var c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var n = Runtime.NewComponent(c.GetType());
				g.Attach(n);
				if (c is Behaviour b) ((Behaviour)n).enabledFlag = b.enabledFlag;
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (var ch in st.children)
			{
				var cg = CloneTree(ch.gameObject, map, pairs);
				cg.transform.parentRef = t;
				t.children.Add(cg.transform);
			}
			return g;
		}

		internal static void RegisterTree(GameObject g)
		{
			Runtime.Register(g);
			foreach (var ch in g.transform.children) RegisterTree(ch.gameObject);
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (var f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			var t = v.GetType();
			if (t.IsValueType || v is string || depth > 10) return v;
			if (v is Array a)
			{
				var na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (var e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
				return nl;
			}
			if (v is IDictionary d)
			{
				var nd = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in d) nd[e.Key] = CopyValue(e.Value, map, depth + 1);
				return nd;
			}
			if (!t.IsDefined(typeof(SerializableAttribute), false) && !Runtime.IsEngineType(t)) return v;
			var n = New(t);
			foreach (var f in Fields(t)) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
			return n;
		}
	}

	// Builds objects from the JSON files under Resources (prefabs, scenes, assets).
	internal sealed class Loader
	{
		readonly List<GameObject> roots = new List<GameObject>();
		readonly List<KeyValuePair<object, JObject>> pending = new List<KeyValuePair<object, JObject>>();
		readonly List<GameObject> built = new List<GameObject>();
		readonly bool template;

		Loader(bool template) { this.template = template; }

		// A scene's objects, registered in the current loading scene and awoken.
		internal static void LoadScene(JObject file)
		{
			var l = new Loader(false);
			foreach (JObject o in (JArray)file["objects"] ?? new JArray()) l.roots.Add(l.Build(o, null));
			l.Finish();
			foreach (var r in l.roots) Runtime.Wake(r);
		}

		// A prefab: one object tree kept as a template (not in a scene, never awoken).
		internal static GameObject LoadPrefab(JObject file)
		{
			var l = new Loader(true);
			var root = l.Build(file, null);
			root.isTemplate = true;
			l.roots.Add(root);
			l.Finish();
			return root;
		}

		internal static Object LoadAsset(JObject file, Type type, string name)
		{
			var a = Placeholders.Blank(type, name);
			var l = new Loader(true);
			l.pending.Add(new KeyValuePair<object, JObject>(a, file));
			l.Finish();
			return a;
		}

		GameObject Build(JObject o, Transform parent)
		{
			var g = new GameObject((string)o["name"] ?? "GameObject", !template) { fromFile = true };
			if (o["active"] != null) g.activeSelfFlag = (bool)o["active"];
			if (o["layer"] != null) g.layer = (int)o["layer"];
			if (o["tag"] != null) g.tag = (string)o["tag"];
			var t = g.transform;
			if (o["position"] != null) t.localPosition = (Vector3)Convert(o["position"], typeof(Vector3));
			if (o["rotation"] != null) t.localRotation = Quaternion.Euler((Vector3)Convert(o["rotation"], typeof(Vector3)));
			if (o["scale"] != null) t.localScale = (Vector3)Convert(o["scale"], typeof(Vector3));
			if (parent != null) { t.parentRef = parent; parent.children.Add(t); }
			built.Add(g);
			foreach (JObject c in (JArray)o["components"] ?? new JArray())
			{
				var typeName = (string)c["type"];
				var type = Runtime.FindType(typeName);
				if (type == null) { Debug.LogError("Unknown component type " + typeName + " on " + g.name); continue; }
				object comp = type == typeof(Transform) ? t : (object)Runtime.NewComponent(type);
				if (!ReferenceEquals(comp, t)) g.Attach((Component)comp);
				pending.Add(new KeyValuePair<object, JObject>(comp, c));
			}
			foreach (var c in g.components.ToArray()) Runtime.AddRequired(g, c.GetType(), false);
			foreach (JObject ch in (JArray)o["children"] ?? new JArray()) Build(ch, t);
			return g;
		}

		void Finish()
		{
			foreach (var p in pending) SetFields(p.Key, p.Value);
			// Unlike Unity, which leaves an unassigned reference null, every null public or
			// [SerializeField] field of a non-abstract engine Object type on loaded assets and
			// components gets a blank: a new child GameObject, its Transform or a blank component
			// on it for GameObject and component types, or a blank object otherwise. On assets,
			// component and GameObject fields stay null.
			foreach (var p in pending) if (!(p.Key is Component)) Placeholders.Fill(p.Key, 0);
			foreach (var g in built) foreach (var c in g.components.ToArray()) Placeholders.Fill(c, 0);
		}

		internal void SetFields(object target, JObject values)
		{
			var type = target.GetType();
			foreach (var prop in values.Properties())
			{
				if (prop.Name == "type" || prop.Name == "$type") continue;
				var f = Serial.Field(type, prop.Name);
				// Unity's serializer only restores fields. Here, a name matching no kept field is
				// set through a public writable property when one exists; otherwise a warning is
				// logged and the value is dropped.
				if (f != null) { f.SetValue(target, Convert(prop.Value, f.FieldType)); continue; }
				var pi = type.GetProperty(prop.Name, BindingFlags.Instance | BindingFlags.Public);
				if (pi != null && pi.CanWrite) pi.SetValue(target, Convert(prop.Value, pi.PropertyType));
				else Debug.LogWarning("No field " + prop.Name + " on " + type.FullName);
			}
		}

		object Convert(JToken tok, Type t)
		{
			if (tok == null || tok.Type == JTokenType.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (typeof(Object).IsAssignableFrom(t)) return Reference((string)tok, t);
			if (t.IsArray)
			{
				var arr = (JArray)tok;
				var a = Array.CreateInstance(t.GetElementType(), arr.Count);
				for (int i = 0; i < arr.Count; i++) a.SetValue(Convert(arr[i], t.GetElementType()), i);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var l = (IList)Activator.CreateInstance(t);
				foreach (var e in (JArray)tok) l.Add(Convert(e, t.GetGenericArguments()[0]));
				return l;
			}
			if (tok is JArray v)
			{
				float F(int i) { return i < v.Count ? (float)v[i] : 0f; }
				if (t == typeof(Vector2)) return new Vector2(F(0), F(1));
				if (t == typeof(Vector3)) return new Vector3(F(0), F(1), F(2));
				if (t == typeof(Vector4)) return new Vector4(F(0), F(1), F(2), F(3));
				if (t == typeof(Quaternion)) return v.Count == 4 ? new Quaternion(F(0), F(1), F(2), F(3)) : Quaternion.Euler(F(0), F(1), F(2));
				if (t == typeof(Color)) return new Color(F(0), F(1), F(2), v.Count > 3 ? F(3) : 1f);
				if (t == typeof(Color32)) return new Color32((byte)F(0), (byte)F(1), (byte)F(2), v.Count > 3 ? (byte)F(3) : (byte)255);
				if (t == typeof(Rect)) return new Rect(F(0), F(1), F(2), F(3));
			}
			if (t.IsEnum && tok.Type == JTokenType.String) return Enum.Parse(t, (string)tok);
			if (tok is JObject jo && !t.IsPrimitive && t != typeof(string))
			{
				var n = Serial.New(t);
				SetFields(n, jo);
				return n;
			}
			return tok.ToObject(t);
		}

		Object Reference(string s, Type t)
		{
			if (string.IsNullOrEmpty(s)) return null;
			if (!s.StartsWith("#")) return Resources.Load(s, t);
			var names = s.Substring(1).Split('/');
			var g = roots.FirstOrDefault(r => r.name == names[0]);
			for (int i = 1; i < names.Length && g != null; i++)
				g = g.transform.Child(names[i])?.gameObject;
			if (g == null) { Debug.LogError("No object " + s); return null; }
			if (t == typeof(GameObject) || t == typeof(Object)) return g;
			return g.components.FirstOrDefault(c => t.IsInstanceOfType(c));
		}
	}

	// Blank stand-ins for missing engine/plug-in parts on objects made from files (and on blanks themselves).
	internal static class Placeholders
	{
		static bool Blankable(Type t) { return Runtime.IsEngineType(t) && !t.IsAbstract && typeof(Object).IsAssignableFrom(t); }

		internal static void Fill(object target, int depth)
		{
			if (depth > 3) return;
			var owner = (target as Component)?.gameObject;
			foreach (var f in Serial.Fields(target.GetType()))
			{
				var t = f.FieldType;
				if (!Blankable(t) || !ReferenceEquals(f.GetValue(target), null) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
				if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
				{
					if (owner == null) continue;
					var child = NewChild(owner.transform, f.Name);
					f.SetValue(target, t == typeof(GameObject) ? child : t == typeof(Transform) ? child.transform : (object)AddBlank(child, t, depth + 1, false));
				}
				else f.SetValue(target, Blank(t, f.Name));
			}
		}

		internal static Object Blank(Type t, string name)
		{
			var a = typeof(ScriptableObject).IsAssignableFrom(t) ? Runtime.CreateAsset(t) : (Object)Activator.CreateInstance(t, true);
			a.name = name;
			return a;
		}

		static GameObject NewChild(Transform parent, string name)
		{
			var template = parent.root.gameObject.isTemplate;
			var g = new GameObject(name, !template) { fromFile = true };
			g.transform.parentRef = parent;
			parent.children.Add(g.transform);
			if (!template) g.sceneRef = parent.root.gameObject.sceneRef;
			return g;
		}

		static Component AddBlank(GameObject g, Type t, int depth, bool wake)
		{
			var c = Runtime.NewComponent(t);
			g.Attach(c);
			Fill(c, depth);
			if (wake && g.activeInHierarchy) Runtime.Wake(g);
			return c;
		}

		internal static Component MissingComponent(GameObject g, Type t)
		{
			if (!g.fromFile || g.destroyed || !typeof(Component).IsAssignableFrom(t) || !Blankable(t)) return null;
			return AddBlank(g, t, 0, true);
		}

		internal static Transform MissingChild(Transform t, string path)
		{
			if (!t.gameObject.fromFile) return null;
			foreach (var part in path.Split('/'))
			{
				if (part.Length == 0) continue;
				t = t.Child(part) ?? NewChild(t, part).transform;
			}
			return t;
		}
	}
}
