using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Causality.Host;
using Causality.Model;
using UnityEngine;

namespace Causality.Tests
{
	/// <summary>Starts the first scene the way the host does, in a fresh save folder unless one is given, and drives it.</summary>
	public static class TestGame
	{
		public static string NewSaveFolder()
		{
			return Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
		}

		public static string Boot(string save = null)
		{
			save = save ?? NewSaveFolder();
			ClearStaticEvents();
			HostRunner.Start(save, false);
			WaitUntil(() => BootstrapController.instance.IsDone);
			return save;
		}

		/// <summary>A fresh process has no listeners on the game's static events; views of earlier tests' worlds still do.</summary>
		public static void ClearStaticEvents()
		{
			foreach (var type in new[] { typeof(ApplicationController), typeof(LevelEditorController) })
			{
				foreach (var f in type.GetFields(BindingFlags.NonPublic | BindingFlags.Static))
				{
					if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
				}
			}
		}

		/// <summary>Steps frames until done holds, at most 15 seconds of game time.</summary>
		public static void WaitUntil(Func<bool> done)
		{
			for (int i = 0; i < 900 && !done(); i++) HostRunner.Frames(1);
		}

		public static void Run(params string[] commands)
		{
			foreach (var c in commands) HostRunner.Run(c);
		}

		/// <summary>A screen point as host command arguments.</summary>
		public static string At(Vector3 p)
		{
			return p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture);
		}
	}
}
