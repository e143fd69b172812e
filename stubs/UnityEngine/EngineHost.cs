// Stands in for the Unity player loop: the host-facing entry (not Unity's API) to set folders, load scenes, step frames and feed input.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static event Action BeforeUpdate;
		public static event Action AfterUpdate;

		// Clears the whole world and points Resources and the save folder (persistentDataPath, PlayerPrefs) at the folders.
		public static void Init(string resourcesFolder, string saveFolder)
		{
			Runtime.Reset();
			SceneManager.Reset();
			Resources.Reset(resourcesFolder);
			Application.persistentDataPath = saveFolder;
			System.IO.Directory.CreateDirectory(saveFolder);
			PlayerPrefs.Reset();
			Input.Reset();
			Time.Reset();
			Screen.Load();
			Application.quitting = false;
			HasQuit = false;
		}

		// True once Application.Quit has ended the run: no frame runs after it.
		public static bool HasQuit { get; internal set; }

		public static void LoadScene(string name) { SceneManager.Load(name, LoadSceneMode.Single, null); }

		public static void Step(float dt)
		{
			if (HasQuit) return;
			Time.Advance(dt);
			Input.BeginFrame();
			Runtime.Frame();
		}

		public static void KeyDown(KeyCode k) { Input.Press(k); }
		public static void KeyUp(KeyCode k) { Input.Release(k); }
		public static void MouseMove(float x, float y) { Input.mousePosition = new Vector3(x, y, 0f); }
		public static void MouseDown(int button) { Input.Press(KeyCode.Mouse0 + button); }
		public static void MouseUp(int button) { Input.Release(KeyCode.Mouse0 + button); }
		public static void TypeText(string s) { Input.Type(s); }

		internal static void RaiseBeforeUpdate() { BeforeUpdate?.Invoke(); }
		internal static void RaiseAfterUpdate() { AfterUpdate?.Invoke(); }
	}
}
