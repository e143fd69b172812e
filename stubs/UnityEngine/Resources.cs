// Stands in for UnityEngine.Resources and TextAsset: assets, prefabs and texts read from the Resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] data = new byte[0];
		public TextAsset() { }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public string text { get { return Encoding.UTF8.GetString(data); } }
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		internal static string folder;
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		internal static void Reset(string resourcesFolder) { folder = resourcesFolder; cache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type type)
		{
			if (string.IsNullOrEmpty(path)) return null;
			if (!cache.TryGetValue(path, out var o) || o == null) o = cache[path] = Read(path, type);
			if (o is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
			return type.IsInstanceOfType(o) ? o : null;
		}

		static Object Read(string path, Type type)
		{
			var file = Path.Combine(folder ?? "", path);
			var name = Path.GetFileName(path);
			if (File.Exists(file + ".json"))
			{
				var json = JObject.Parse(File.ReadAllText(file + ".json"));
				if (json["$type"] == null) { var g = Loader.LoadPrefab(json); g.name = name; return g; }
				var t = Runtime.FindType((string)json["$type"]);
				if (t == null) { Debug.LogError("Unknown asset type " + json["$type"] + " in " + path); return null; }
				return Loader.LoadAsset(json, t, name);
			}
			foreach (var ext in new[] { ".xml", ".txt", ".bytes" })
				if (File.Exists(file + ext)) return new TextAsset(File.ReadAllBytes(file + ext)) { name = name };
			// When no file exists, an engine asset type other than a component, GameObject or
			// TextAsset gets a blank object of that type, where Unity returns null.
			if (Runtime.IsEngineType(type) && !type.IsAbstract && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && type != typeof(TextAsset) && typeof(Object).IsAssignableFrom(type))
				return Placeholders.Blank(type, name);
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
	}
}
