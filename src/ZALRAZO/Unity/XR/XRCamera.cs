using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;

namespace ZALRAZO.Unity.XR
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using UnityEngine;

	/// <summary>
	/// Device camera
	///
	/// Store a list of Ingame cameras that are used for rendering an Head-Mount-Display (HMD).
	/// 
	/// </summary>
	[AddComponentMenu("ZALRAZO/XR/Camera (XRCamera)")]
	public class XRCamera : MonoBehaviour
	{
		public enum Type
		{
			Device,
			Assist
		}

		/// <summary>
		/// Delegate of XRCamera.
		/// </summary>
		public delegate void XRCameraListEvent(ReadOnlyCollection<XRCamera> list);

		/// <summary>
		/// Occurs when the list of enabled cameras changes
		/// </summary>
		public static event XRCameraListEvent OnChange;

		/// <summary>
		/// Which render mode that should be applied to this camera.
		/// In combined mode one of the cameras may be used to project an reference image
		/// </summary>
		public Type renderTo;

		[System.NonSerialized]
		private Camera _camera;

		public Camera camera
		{
			get
			{
				if (_camera == null)
				{
					_camera = this.gameObject.GetComponent<Camera>();
				}

				return _camera;
			}
		}

		[System.NonSerialized]
		private static List<XRCamera> instances = new List<XRCamera>();

		void OnEnable()
		{
			// Cameras are listed in enable order, and listeners are told after every change with a
			// read-only view of the live list.
			instances.Add(this);

			if (OnChange != null)
				OnChange(instances.AsReadOnly());
		}

		void OnDisable()
		{
			instances.Remove(this);

			if (OnChange != null)
				OnChange(instances.AsReadOnly());
		}

		// Use this for initialization
		void Start()
		{
		}

		/// <summary>
		/// The logger.
		/// </summary>
		[System.NonSerialized]
		private static Utils.Log.ILogger _logger;

		/// <summary>
		/// Gets the logger.
		/// </summary>
		/// <value>The logger.</value>
		public static Utils.Log.ILogger logger
		{
			get
			{
				// The logger is resolved lazily and stays null if no logging implementation is
				// registered, in which case logging calls throw.
				if (_logger == null)
				{
					var logging = Implementator.Get<Utils.Log.ILogging>();
					if (logging != null)
					{
						_logger = logging.Get("UnityLogger", "XR");
					}
				}

				return _logger;
			}
		}

		/// <summary>
		/// Logs the format.
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="paramList">Parameter list.</param>
		[System.Diagnostics.Conditional("DEBUG_XR")]
		public static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		/// <summary>
		/// Logs the warning.
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="paramList">Parameter list.</param>
		[System.Diagnostics.Conditional("DEBUG_XR")]
		public static void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}

		/// <summary>
		/// Logs the error.
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="paramList">Parameter list.</param>
		[System.Diagnostics.Conditional("DEBUG_XR")]
		public static void LogError(string format, params object[] paramList)
		{
			logger.Error(format, paramList);
		}
	}
}
