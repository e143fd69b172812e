// Stands in for UnityEngine.Input, KeyCode and Touch: keys and mouse fed by EngineHost, read per frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand,
		Mouse0 = 323, Mouse1, Mouse2,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
		JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> nextDown = new HashSet<KeyCode>(), nextUp = new HashSet<KeyCode>();
		static string typed = "", nextTyped = "";
		static int resetFrame = -1;

		public static Vector3 mousePosition { get; internal set; }
		public static string inputString { get { return Live ? typed : ""; } }
		/// <summary>
		/// Touch count is fixed at 0 and GetTouch ignores its index, unlike Unity, which reports
		/// the touches on a touch screen.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { return new Touch(); }

		static bool Live { get { return resetFrame != Time.frameCount; } }

		public static bool GetKey(KeyCode k) { return Live && held.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return Live && down.Contains(k); }
		public static bool GetKeyUp(KeyCode k) { return Live && up.Contains(k); }
		public static bool GetMouseButton(int b) { return GetKey(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonDown(int b) { return GetKeyDown(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonUp(int b) { return GetKeyUp(KeyCode.Mouse0 + b); }

		/// <summary>
		/// The value jumps straight to -1, 0 or 1 and an unknown name gives 0; Unity's axes ease
		/// toward their value over frames, and an axis that isn't set up throws an
		/// ArgumentException.
		/// </summary>
		public static float GetAxis(string axis)
		{
			if (axis == "Horizontal") return Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A);
			if (axis == "Vertical") return Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S);
			return 0f;
		}
		static float Axis(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1f : 0f; }

		public static void ResetInputAxes() { resetFrame = Time.frameCount; }

		internal static void Reset()
		{
			held.Clear(); down.Clear(); up.Clear(); nextDown.Clear(); nextUp.Clear();
			typed = nextTyped = ""; resetFrame = -1; mousePosition = Vector3.zero;
		}

		internal static void Press(KeyCode k) { if (held.Add(k)) nextDown.Add(k); }
		internal static void Release(KeyCode k) { if (held.Remove(k)) nextUp.Add(k); }
		internal static void Type(string s) { nextTyped += s; }

		// Events fed since the last frame become this frame's down/up/typed sets.
		internal static void BeginFrame()
		{
			down.Clear(); up.Clear();
			down.UnionWith(nextDown); up.UnionWith(nextUp);
			nextDown.Clear(); nextUp.Clear();
			typed = nextTyped; nextTyped = "";
		}
	}
}
