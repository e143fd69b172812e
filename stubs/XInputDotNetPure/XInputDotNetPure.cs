// Stands in for the rest of XInputDotNetPure (the part besides src/XInputDotNetPure/GamePad.cs): pad state types and the native XInput calls, which answer "no pad connected".
using System;
using System.Runtime.InteropServices;

namespace XInputDotNetPure
{
	public enum PlayerIndex { One, Two, Three, Four }

	public struct GamePadState
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct RawState
		{
			public uint dwPacketNumber;
			public ushort wButtons;
			public byte bLeftTrigger, bRightTrigger;
			public short sThumbLX, sThumbLY, sThumbRX, sThumbRY;
		}

		public bool IsConnected { get; private set; }

		public GamePadState(bool isConnected, RawState rawState) : this() { IsConnected = isConnected; }
	}

	public class Imports
	{
		const uint ErrorDeviceNotConnected = 1167;

		// Leaves a zeroed state and reports that no pad is connected.
		public static uint XInputGamePadGetState(uint playerIndex, IntPtr pState)
		{
			Marshal.StructureToPtr(new GamePadState.RawState(), pState, false);
			return ErrorDeviceNotConnected;
		}

		public static void XInputGamePadSetState(uint playerIndex, float leftMotor, float rightMotor) { }
	}
}
