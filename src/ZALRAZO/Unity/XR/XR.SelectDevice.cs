/*
 * Assigns to the IUser on this object or a parent, for the configured side, the first device under
 * this object whose GameObject name contains the given text, ignoring case. If no device matches,
 * null is passed to SetDevice. Nothing happens when no user is found, and Log compiles away unless
 * DEBUG_SELECT_DEVICE is defined.
 */
using UnityEngine;

using ZALRAZO.Utils.Log;

namespace ZALRAZO.Unity.XR
{
	public class SelectDevice : MonoBehaviour
	{
		private static ILogger _logger = null;
		public static ILogger logger
		{
			get
			{
				if (_logger == null)
				{
					ILogging service = ZALRAZO.Utils.Implementator.Get<ILogging>();
					if (service != null)
						_logger = service.Get("UnityLogger", "SELECT_DEVICE");
				}
				return _logger;
			}
		}
		
		[System.Diagnostics.Conditional("DEBUG_SELECT_DEVICE")]
		public static void Log( string format, params object[] paramList )
		{
			logger.Info(format, paramList);
		}

		public Side side = Side.Right;

		public void ByName( string name )
		{
			IUserDevice deviceToSelect = null;
			IUser user = GetComponentInParent<IUser>();

			if( user != null )
			{
				// Only devices under this component's own GameObject are searched, in
				// GetComponentsInChildren order.
				IUserDevice[] devices = GetComponentsInChildren<IUserDevice>();
				foreach(IUserDevice device in devices)
				{
					if( device.gameObject.name.ToLower().Contains(name.ToLower()) )
					{
						deviceToSelect = device;
						break;
					}
				}

				user.SetDevice(side, deviceToSelect);
			}
		}
	}
}
