using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Causality.Host
{
	/// <summary>
	/// Does Unity's part for the host and the tests: points the engine stand-in at the build's Resources and a save
	/// folder, loads the first scene and steps frames at 60 per second of game time while commands feed input.
	/// </summary>
	public static class HostRunner
	{
		public const float FrameTime = 1f / 60f;
		public const float CommandGap = 0.1f;

		public static string ResourcesFolder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static void Start(string saveDir, bool editor)
		{
			// Unity loads the game's scripts before the first scene; here the game assembly is loaded by name.
			System.Reflection.Assembly.Load("Game");
			EngineHost.Init(ResourcesFolder, saveDir);
			EngineHost.LoadScene(editor ? "LevelEditor" : "Main");
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++) EngineHost.Step(FrameTime);
		}

		public static void Wait(float seconds)
		{
			Frames((int)Math.Round(seconds / FrameTime));
		}

		/// <summary>Runs one command line; false once the command is quit or the game has quit.</summary>
		public static bool Run(string command)
		{
			var parts = command.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0 || parts[0].StartsWith("#")) return true;
			var arg = parts.Length > 1 ? parts[1] : "";
			switch (parts[0].ToLowerInvariant())
			{
				case "quit":
					return false;
				case "wait":
					Wait(Number(arg));
					return !EngineHost.HasQuit;
				case "hold":
					var hold = arg.Split(' ');
					var held = Enum.Parse<KeyCode>(hold[0], true);
					EngineHost.KeyDown(held);
					Wait(Number(hold[1]));
					EngineHost.KeyUp(held);
					break;
				case "down":
					EngineHost.KeyDown(Enum.Parse<KeyCode>(arg, true));
					break;
				case "up":
					EngineHost.KeyUp(Enum.Parse<KeyCode>(arg, true));
					break;
				case "move":
					var to = arg.Split(' ');
					EngineHost.MouseMove(Number(to[0]), Number(to[1]));
					break;
				case "click":
				case "drag":
					// Presses at the first point, moves through the others a frame each, releases at the last (a click has one point).
					var pts = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					for (int i = 0; i + 1 < pts.Length; i += 2)
					{
						EngineHost.MouseMove(Number(pts[i]), Number(pts[i + 1]));
						if (i == 0) EngineHost.MouseDown(0);
						Frames(1);
					}
					EngineHost.MouseUp(0);
					break;
				case "type":
					EngineHost.TypeText(arg);
					break;
				default:
					if (!Enum.TryParse(parts[0], true, out KeyCode key)) { Console.WriteLine("Unknown command: " + command); return true; }
					EngineHost.KeyDown(key);
					Frames(1);
					EngineHost.KeyUp(key);
					break;
			}
			Wait(CommandGap);
			return !EngineHost.HasQuit;
		}

		static float Number(string s) { return float.Parse(s.Trim(), CultureInfo.InvariantCulture); }
	}
}
