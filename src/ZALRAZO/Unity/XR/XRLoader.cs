/*
 * A component, active in both edit and play mode, that pins its own transform to the world origin.
 * Each frame it re-fetches the ReplayManager, PreDefaultTime and PostDefaultTime references from
 * ReplayManager whenever the static cache holds a null or destroyed object. It then mirrors them
 * into read-only inspector fields. Quitting disables the component and drops the cached
 * references.
 */
using System;
using UnityEngine;

using ZALRAZO.Unity;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR
{
	[ExecuteInEditMode]
	[AddComponentMenu("ZALRAZO/XR/Loader (XRLoader)")]
		public class XRLoader :
	#region Heritage
	MonoBehaviour
	{

		#endregion Heritage
		//****************************************************************************//

		public static bool IsDestroyed(object obj)
		{
			// Like this because of Unity... Thanks !
			if (obj != null && !obj.Equals(null))
				return false;
			// A destroyed Unity object compares equal to null through Equals even though the
			// reference itself is non-null. Both that case and a plain null count as destroyed.
			return true;
		}

		#region Destroy

		//****************************************************************************//

		void Update()
		{
			// The transform is assigned only when it differs, so a transform already at the origin
			// is not rewritten every frame.
			if (transform.position != Vector3.zero)
			{
				transform.position = Vector3.zero;
			}
			if (transform.rotation != Quaternion.identity)
			{
				transform.rotation = Quaternion.identity;
			}
			// The cached statics are shared by all loaders and are replaced only when missing or
			// destroyed.
			if (IsDestroyed(replayManager))
			{
				replayManager = ReplayManager.instance;
			}
			if (IsDestroyed(preDefaultTime))
			{
				preDefaultTime = ReplayManager.preDefaultTime;
			}
			if (IsDestroyed(postDefaultTime))
			{
				postDefaultTime = ReplayManager.postDefaultTime;
			}

			// Instance copies of the statics, so the current references show in the inspector.
			replayManagerInstance = replayManager;
			preDefaultTimeInstance = preDefaultTime;
			postDefaultTimeInstance = postDefaultTime;
		}

		private void OnApplicationQuit()
		{
			// Disabling the component stops Update from fetching the references again after they
			// are cleared below.
			enabled = false;
			replayManager = null;
			preDefaultTime = null;
			postDefaultTime = null;

		}
		#endregion
		//****************************************************************************//

		#region Variables

		private static ILogger _logger;
		
		public static ILogger logger
		{
			get
			{
				if (_logger == null)
				{
					ILogging logging = Implementator.Get<ILogging>();
					if (logging != null)
					{
						_logger = logging.Get("UnityLogger", "XR");
					}
				}

				return _logger;
			}
		}

		/// <summary>
		/// Display-only mirrors, written every Update.
		/// </summary>
		[ReadOnlyAttribute]
		public ReplayManager replayManagerInstance;
		[ReadOnlyAttribute]
		public PreDefaultTime preDefaultTimeInstance;
		[ReadOnlyAttribute]
		public PostDefaultTime postDefaultTimeInstance;
		[NonSerialized]
		static ReplayManager replayManager;
		[NonSerialized]
		static PreDefaultTime preDefaultTime;
		[NonSerialized]
		static PostDefaultTime postDefaultTime;

		[System.Diagnostics.Conditional("DEBUG_XR")]
		private static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_XR")]
		private static void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}
		
		[System.Diagnostics.Conditional("DEBUG_XR")]
		public static void LogError(string format, params object[] paramList)
		{
			logger.Error(format, paramList);
		}
		#endregion
	}
}
