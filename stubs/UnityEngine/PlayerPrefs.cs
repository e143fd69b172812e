// Stands in for UnityEngine.PlayerPrefs: key/value pairs kept in PlayerPrefs.json in the save folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string File_ { get { return Path.Combine(Application.persistentDataPath ?? "", "PlayerPrefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
					values = File.Exists(File_) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(File_)) : new Dictionary<string, object>();
				return values;
			}
		}

		internal static void Reset() { values = null; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && (v is long || v is int) ? System.Convert.ToInt32(v) : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out var v) && (v is double || v is float) ? System.Convert.ToSingle(v) : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }

		/// <summary>
		/// Values reach the file only when Save is called; Unity also writes them when the
		/// application quits, and this stub does not.
		/// </summary>
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(File_, JsonConvert.SerializeObject(Values, Formatting.Indented));
		}
	}
}
