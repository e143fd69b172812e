// Stands in for UnityEngine.Application, Screen, Resolution, Cursor, SystemInfo, Social, Debug and their enums.
using System;
using System.IO;
using System.Net.NetworkInformation;

namespace UnityEngine
{
	public enum RuntimePlatform { LinuxPlayer = 13, XboxOne = 27 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum DeviceType { Desktop = 3 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		public static string persistentDataPath { get; internal set; }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// Always LinuxPlayer whatever the host, whereas Unity gives the platform actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static int targetFrameRate { get; set; } = -1;
		// As Unity's desktop player: reachable over the local network while any network interface is up.
		public static NetworkReachability internetReachability
		{
			get { return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
		}

		/// <summary>
		/// Only logs the address, whereas Unity opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		internal static bool quitting;

		// The player quits once the frame in progress has finished (see Runtime.Frame).
		public static void Quit() { Debug.Log("Application.Quit"); quitting = true; }

		internal static void Log(string text, string stack, LogType type) { logMessageReceived?.Invoke(text, stack, type); }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static float dpi { get { return 96f; } }
		public static bool fullScreen { get; set; }
		/// <summary>
		/// Fixed values, whereas Unity reports the monitor's own resolution and supported modes.
		/// </summary>
		public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080 }; } }
		public static Resolution[] resolutions
		{
			get { return new[] { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1600, height = 900 }, new Resolution { width = 1920, height = 1080 } }; }
		}
		// As Unity's player, the last resolution and full-screen mode set are kept for the next run, here in the save folder.
		static string File_ { get { return Path.Combine(Application.persistentDataPath, "Screen.txt"); } }

		public static void SetResolution(int w, int h, bool full)
		{
			width = w; height = h; fullScreen = full;
			File.WriteAllText(File_, w + " " + h + " " + full);
		}

		internal static void Load()
		{
			var kept = File.Exists(File_) ? File.ReadAllText(File_).Split(' ') : new[] { "1280", "720", "False" };
			width = int.Parse(kept[0]); height = int.Parse(kept[1]); fullScreen = bool.Parse(kept[2]);
		}
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	/// <summary>
	/// Only operatingSystem and processorCount come from the host; every other value is fixed,
	/// whereas Unity reads them from the device.
	/// </summary>
	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in PC"; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static string processorType { get { return "Stand-in CPU"; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int systemMemorySize { get { return 8192; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static string graphicsDeviceName { get { return "Stand-in GPU"; } }
		public static string graphicsDeviceVendor { get { return "None"; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static int graphicsDeviceVendorID { get { return 0; } }
		public static string graphicsDeviceVersion { get { return "None"; } }
		public static int graphicsShaderLevel { get { return 30; } }
		public static bool graphicsMultiThreaded { get { return false; } }
		public static bool supportsShadows { get { return false; } }
		public static int supportedRenderTargetCount { get { return 1; } }
		public static bool supportsAccelerometer { get { return false; } }
		public static bool supportsGyroscope { get { return false; } }
		public static bool supportsLocationService { get { return false; } }
		public static bool supportsVibration { get { return false; } }
		public static bool supportsImageEffects { get { return true; } }
	}

	public static class Social
	{
		/// <summary>
		/// Only logs, whereas Unity asks the active social platform to show its achievements.
		/// </summary>
		public static void ShowAchievementsUI() { Debug.Log("Social.ShowAchievementsUI"); }
	}

	public static class Debug
	{
		public static void Log(object message) { Write(message, LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Log); }
		public static void LogException(Exception e) { Write(e, LogType.Exception); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

		static void Write(object message, LogType type)
		{
			var text = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			var e = message as Exception;
			// Unity hands on the exception's stack, else the stack of the call (skipping this and the Debug method).
			Application.Log(e != null ? e.GetType().Name + ": " + e.Message : text, e != null ? e.StackTrace ?? "" : new System.Diagnostics.StackTrace(2, true).ToString(), type);
		}
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	// Inspector and component attributes: markers only.
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}
}

