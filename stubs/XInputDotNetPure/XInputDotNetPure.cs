// Stands in for the rest of XInputDotNetPure (the part besides src/XInputDotNetPure/GamePad.cs): pad state types and the native XInput calls, which answer "no pad connected".
using System;

namespace XInputDotNetPure
{
	public enum PlayerIndex { One, Two, Three, Four }

	// Nothing in the game reads a pad's state; GamePad.GetState only builds one.
	public struct GamePadState
	{
		public struct RawState { }

		public GamePadState(bool isConnected, RawState rawState) : this() { }
	}

	public class Imports
	{
		const uint ErrorDeviceNotConnected = 1167;

		// Reports that no pad is connected.
		public static uint XInputGamePadGetState(uint playerIndex, IntPtr pState) { return ErrorDeviceNotConnected; }

		public static void XInputGamePadSetState(uint playerIndex, float leftMotor, float rightMotor) { }
	}
}
