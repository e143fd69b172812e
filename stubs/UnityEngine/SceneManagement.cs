// Stands in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode) and AsyncOperation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		internal void Complete() { isDone = true; }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal int handle;
		internal string sceneName;
		public string name { get { return sceneName; } }
		public bool isLoaded { get { return handle != 0 && SceneManager.loaded.Contains(this); } }
		public bool IsValid() { return handle != 0; }
		public GameObject[] GetRootGameObjects()
		{
			var s = this;
			return Runtime.LiveObjects().Where(g => g.transform.parentRef == null && g.sceneRef == s).ToArray();
		}
		public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
		public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
		public override bool Equals(object o) { return o is Scene s && s.handle == handle; }
		public override int GetHashCode() { return handle; }
	}

	public static class SceneManager
	{
		internal static readonly List<Scene> loaded = new List<Scene>();
		internal static Scene dontDestroyScene = new Scene { handle = -1, sceneName = "DontDestroyOnLoad" };
		static readonly List<Action> queue = new List<Action>();
		static int nextHandle = 1;

		internal static void Reset() { loaded.Clear(); queue.Clear(); Runtime.activeScene = default(Scene); }

		public static bool SetActiveScene(Scene scene) { if (!scene.isLoaded) return false; Runtime.activeScene = scene; return true; }
		public static Scene GetSceneByName(string name) { return loaded.FirstOrDefault(s => s.name == name); }

		/// <summary>
		/// The load is only queued here and runs in one go at the end of the current frame, whereas
		/// Unity spreads a load over frames and reports progress, which this operation lacks.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			queue.Add(() => Load(name, mode, op));
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(string name)
		{
			var op = new AsyncOperation();
			queue.Add(() => { Unload(GetSceneByName(name)); op.Complete(); });
			return op;
		}

		// Runs the loads and unloads asked for during the frame, as Unity does before the next one.
		internal static void RunPending()
		{
			while (queue.Count > 0)
			{
				var a = queue[0];
				queue.RemoveAt(0);
				a();
			}
		}

		static void Unload(Scene scene)
		{
			if (!scene.isLoaded) return;
			foreach (var g in scene.GetRootGameObjects()) Runtime.DestroyNow(g);
			loaded.Remove(scene);
			if (Runtime.activeScene == scene) Runtime.activeScene = loaded.FirstOrDefault();
			Debug.Log("Scene unloaded: " + scene.name);
		}

		internal static void Load(string name, LoadSceneMode mode, AsyncOperation op)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (var g in Runtime.LiveObjects())
					if (g.transform.parentRef == null && !Runtime.dontDestroy.Contains(g)) Runtime.DestroyNow(g);
				loaded.Clear();
			}
			var scene = new Scene { handle = nextHandle++, sceneName = name };
			loaded.Add(scene);
			if (mode == LoadSceneMode.Single || !Runtime.activeScene.IsValid()) Runtime.activeScene = scene;
			Debug.Log("Scene loaded: " + name + (mode == LoadSceneMode.Additive ? " (additive)" : ""));
			var file = Path.Combine(Resources.folder ?? "", "Scenes", name + ".json");
			Runtime.loadingScene = scene;
			// A name with no scene file still loads as an empty scene, whereas Unity logs an error
			// and loads nothing for a scene that is not in the build.
			try { if (File.Exists(file)) Loader.LoadScene(JObject.Parse(File.ReadAllText(file))); }
			finally { Runtime.loadingScene = default(Scene); }
			op?.Complete();
		}
	}
}
