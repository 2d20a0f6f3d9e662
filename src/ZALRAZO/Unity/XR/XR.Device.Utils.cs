/*
 * Lazily resolves a logger named DEVICE from the registered ILogging service and exposes info,
 * warning and error methods. Calls to those methods are compiled away unless DEBUG_DEVICE is
 * defined.
 */
using System.Diagnostics;
using ZALRAZO.Utils.Log;

namespace ZALRAZO.Unity.XR
{
	public static class Device
	{
		private static ILogger _logger = null;
		public static ILogger logger
		{
			get
			{
				// The lookup runs again on each read until a service is found.
				if (_logger == null)
				{
					ILogging service = ZALRAZO.Utils.Implementator.Get<ILogging>();
					if (service != null)
						_logger = service.Get("UnityLogger", "DEVICE");
				}
				return _logger;
			}
		}

		[System.Diagnostics.Conditional("DEBUG_DEVICE")]
		public static void Log( string format, params object[] paramList )
		{
			logger.Info(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_DEVICE")]
		public static void LogWarning( string format, params object[] paramList )
		{
			logger.Warn(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_DEVICE")]
		public static void LogError( string format, params object[] paramList )
		{
			logger.Error(format, paramList);
		}
	}
}
