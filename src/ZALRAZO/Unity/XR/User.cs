/*
 * Holds three serializable settings classes that Unity fills through serialization, along with a
 * lazily fetched logger and three logging helpers. PlayerSettings raises an event when handed or
 * height actually changes, while TrackingSettings and Anchors are plain fields. The define at the
 * top decides whether calls to the helpers made in this file are compiled in.
 */
#define DEBUG_USER

using UnityEngine;

using ZALRAZO.Utils.Log;
using ZALRAZO.Unity;

using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR
{
	public static class User
	{
		// ================================================================================
		// CLASS PlayerSettings
		// ================================================================================
		[System.Serializable]
		public class PlayerSettings
		{
			public delegate void OnPlayerSettingsChangeDelegate();
			public event OnPlayerSettingsChangeDelegate OnHandedChange;
			public event OnPlayerSettingsChangeDelegate OnHeightChange;

			/// <summary>
			/// Unity serializes the private field directly, so values it writes bypass the setter
			/// and raise no event.
			/// </summary>
			[SerializeField]
			private Handed _handed;
			public Handed handed
			{
				get
				{
					return (_handed);
				}

				set
				{
					// The event fires only on a real change, so assigning the current value does
					// nothing.
					if (_handed != value)
					{
						_handed = value;

						if (OnHandedChange != null)
						{
							OnHandedChange();
						}
					}
				}
			}

			[SerializeField]
			private float _height = 1.8f;
			public float height
			{
				get
				{
					return (_height);
				}

				set
				{
					// The comparison is exact, so any difference in the float, however small,
					// fires OnHeightChange.
					if (_height != value)
					{
						_height = value;

						if (OnHeightChange != null)
						{
							OnHeightChange();
						}
					}
				}
			}

			public float radius = 0.2f;
			public float maxStepHeight = 0.5f;
		}

		// ================================================================================
		// CLASS TrackingSettings
		// ================================================================================
		[System.Serializable]
		public class TrackingSettings
		{
			public GroundOrigin groundOrigin;
			public BodyOrientation bodyOrientation;
			public float headBodyMaxAngle = 45.0f;
			public float headBodyMinAngle = 10.0f;
			public bool headIsTracked = true;
			public bool rightHandIsTracked = true;
			public bool leftHandIsTracked = true;
		}

		// ================================================================================
		// CLASS Anchors
		// ================================================================================
		[System.Serializable]
		public class Anchors
		{
			/// <summary>
			/// These are object references to be assigned through serialization, and nothing here
			/// fills them.
			/// </summary>
			public GameObject devices;
			public GameObject common;
			public GameObject head;
			public GameObject leftHand;
			public GameObject rightHand;
		}


		// ================================================================================
		// LOGGING
		// ================================================================================
		private static ILogger _logger;
		public static ILogger logger
		{
			get
			{
				// If no ILogging implementation is registered, _logger stays null and the lookup
				// is tried again on every access.
				if (_logger == null)
				{
					ILogging loggingSystem = ZALRAZO.Utils.Implementator.Get<ILogging>();

					if (loggingSystem != null)
					{
						_logger = loggingSystem.Get("UnityLogger", "USER");
					}
				}

				return (_logger);
			}
		}

		/// <summary>
		/// Calls compile only where DEBUG_USER is defined in the calling file, and elsewhere the
		/// call and its argument evaluation are removed.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG_USER")]
		public static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_USER")]
		public static void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_USER")]
		public static void LogError(string format, params object[] paramList)
		{
			logger.Error(format, paramList);
		}
	}
}
