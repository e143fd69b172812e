/*
 * Wraps native XInput calls for reading a pad's state and setting its two motors.
 */
namespace XInputDotNetPure
{
	public class GamePad
	{
		public static GamePadState GetState(PlayerIndex playerIndex)
		{
			// An unmanaged buffer the size of RawState receives the native state; it is copied
			// into a managed struct and freed before returning.
			System.IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(
				System.Runtime.InteropServices.Marshal.SizeOf(typeof(GamePadState.RawState)));
			
			uint success = Imports.XInputGamePadGetState((uint)playerIndex, ptr);

			GamePadState.RawState rawState =
				(GamePadState.RawState)System.Runtime.InteropServices.Marshal.PtrToStructure(
				ptr, typeof(GamePadState.RawState));

			System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);

			// A zero return code is treated as success and passed with the raw state.
			return new GamePadState(success == 0, rawState);
		}

		public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
		{
			Imports.XInputGamePadSetState((uint)playerIndex, leftMotor, rightMotor);
		}
	}
}
