/*
 * Keeps eight Xbox One controller slots and tells InputManager whenever a slot connects or
 * disconnects.
 */
using System.Collections.Generic;


namespace InControl
{
	// @class
	// InputDeviceManager implementation that tracks Xbox One controllers.
	public class XboxOneInputDeviceManager : InputDeviceManager
	{
		const int maxDevices = 8;

		/// <summary>
		/// Connection state seen on the previous Update, one entry per slot; a device is attached
		/// or detached only when its current state differs from this.
		/// </summary>
		bool[] deviceConnected = new bool[ maxDevices ];


		public XboxOneInputDeviceManager()
		{
			// Devices are numbered 1 to 8, while the list and array index them from 0.
			for (uint i = 1; i <= maxDevices; i++)
			{
				devices.Add( new XboxOneInputDevice( i ) );
			}
			// An initial pass attaches controllers that are already connected when the manager is
			// built.
			Update( 0, 0.0f );
		}


		public override void Update( ulong updateTick, float deltaTime )
		{
			for (int i = 0; i < maxDevices; i++)
			{
				var device = devices[i] as XboxOneInputDevice;
				if (device.IsConnected != deviceConnected[i])
				{
					if (device.IsConnected)
					{
						InputManager.AttachDevice( device );
					}
					else
					{
						InputManager.DetachDevice( device );
					}
					deviceConnected[i] = device.IsConnected;
				}
			}
		}


		public override void Destroy()
		{
		}

			
		public static bool CheckPlatformSupport( ICollection<string> errors )
		{
			if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.XboxOne)
			{
				return false;
			}
			return true;
		}


		/// <summary>
		/// Registers the manager only when the platform check passes; otherwise logs any errors the
		/// check collected and returns false.
		/// </summary>
		static internal bool Enable()
		{
			var errors = new List<string>();
			if (CheckPlatformSupport( errors ))
			{
				InputManager.AddDeviceManager<XboxOneInputDeviceManager>();
				return true;
			}
			else
			{
				foreach (string error in errors)
				{
					Logger.LogError( error );
				}
				return false;
			}
		}
	}
}
