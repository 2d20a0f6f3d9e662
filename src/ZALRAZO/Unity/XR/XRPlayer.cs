/*
 * Chooses which of four user rigs is active, and whether the assistant and UI screen show, from an
 * XRSettings asset. In edit mode, missing settings are obtained by reflection from an editor type
 * whose name contains XRPlayerEditor. Inspector edits set a flag in OnAfterDeserialize, and
 * OnValidate then reapplies the rig choice and, if enabled, the player settings. In play mode, the
 * first Awake stores the user and assist values in statics for the whole run, creates the replay
 * and notify managers, and hooks license callbacks that check the runtime user. Camera change
 * events set the stereo eye mask of assist cameras.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/XR/Player (XRPlayer)")]
	public class XRPlayer :
	#region Heritage
	MonoBehaviour,
	ISerializationCallbackReceiver
	{

		#endregion Heritage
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
					if (logging!=null)
					{
						_logger = logging.Get("UnityLogger", "XR");
					}
				}

				return _logger;
			}
		}

		[System.Diagnostics.Conditional("DEBUG_XR")]
		public static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}
		
		[System.Diagnostics.Conditional("DEBUG_XR")]
		public static void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}
		
		[System.Diagnostics.Conditional("DEBUG_XR")]
		public static void LogError(string format, params object[] paramList)
		{
			logger.Error(format, paramList);
		}


		/// <summary>
		/// Reflection results are cached after the first successful lookup and reused.
		/// </summary>
		private MethodInfo applyPlayerSettingsMethod = null;
		private MethodInfo getOrCreatePlayerSettingsMethod = null;

		public static readonly string[] userDisplayNames = new string[] {
			"Classic (Standard PC)",
			"Cave (Multi-Face VR System by ZALRAZO)",
			"Rift (Headset by Oculus using OVR)",
			"Vive (Headset by HTC using SteamVR)"
		};
		
		/// <summary>
		/// Static, so the user read by the first Awake applies to every player until quit.
		/// </summary>
		[NonSerialized]
		private static XRUser? _runtimeUser = null;

		[SerializeField]
		private XRSettings _settings;
		public XRSettings settings
		{
			get
			{
				// Resolved lazily. Outside edit mode CreatePlayerSettings returns null, so the
				// value stays unassigned unless it was serialized.
				if (_settings == null)
				{
					AssignPlayerSettings();
				}
				return _settings;
			}
			set { _settings = value; }
		}

		private XRSettings CreatePlayerSettings()
		{
			XRSettings settings = null;

			// Runs only in the editor while not playing; in play mode or a build, null is
			// returned.
			if (PlayMode.isEditor && !PlayMode.application.isPlaying)
			{
				if (getOrCreatePlayerSettingsMethod == null)
				{
					// Scans the types of all loaded assemblies for a name containing
					// XRPlayerEditor, then takes its non-public static GetOrCreatePlayerSettings,
					// which is invoked with no arguments.
					foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
					{
						foreach (Type type in assembly.GetTypes())
						{
							if (type.FullName.Contains("XRPlayerEditor"))
							{
								getOrCreatePlayerSettingsMethod = type.GetMethod("GetOrCreatePlayerSettings", BindingFlags.NonPublic | BindingFlags.Static);
								if (getOrCreatePlayerSettingsMethod != null)
								{
									break;
								}
							}
						}
					}
				}
				if (getOrCreatePlayerSettingsMethod != null)
				{
					Debug.LogFormat("XRPlayerEditor.GetOrCreatePlayerSettings");
					settings = (XRSettings)getOrCreatePlayerSettingsMethod.Invoke(null, new object[] { });
				}
				else
				{
					Debug.LogWarningFormat("XRPlayerEditor.GetOrCreatePlayerSettings not found in ANY assembly !");
				}
			}


			return settings;
		}

		[ContextMenu("Create or assign default XRSettings")]
		private void AssignPlayerSettings()
		{
			_settings = CreatePlayerSettings();
		}

		public XRUser user
		{
			get
			{
				return settings.user;
			}
			// In play mode the value is only stored. Rigs switch immediately only while not
			// playing; during play they follow the user chosen in Awake.
			set
			{
				settings.user = value;

				if (!PlayMode.application.isPlaying)
				{
					OnUserChange(settings.user);
				}
			}
		}

		[SerializeField]
		private bool _assist = true;

		/// <summary>
		/// Holds the assist value for the run, in the same way as _runtimeUser.
		/// </summary>
		[NonSerialized]
		private static bool? _runtimeCollaborative = null;

		public bool assist
		{
			get
			{
				return settings.assist;
			}
			set
			{
				settings.assist = value;

				if (!PlayMode.application.isPlaying)
				{
					OnAssistChange(settings.assist);
				}
			}
		}

		/// <summary>
		/// Each edit* property forwards to the settings asset, so reading or writing it needs
		/// settings to resolve to a non-null asset.
		/// </summary>
		public bool editPlayerSettings
		{
			get
			{
				return settings.editPlayerSettings;
			}
			set
			{
				settings.editPlayerSettings = value;
			}
		}

		public bool editEyeMask
		{
			get
			{
				return settings.editEyeMask;
			}
			set
			{
				settings.editEyeMask = value;
			}
		}

		public bool editVRDevice
		{
			get
			{
				return settings.editVRDevice;
			}
			set
			{
				settings.editVRDevice = value;
			}
		}

		public bool editApiRendering
		{
			get
			{
				return settings.editApiRendering;
			}
			set
			{
				settings.editApiRendering = value;
			}
		}

		public bool editRunInBackground
		{
			get
			{
				return settings.editRunInBackground;
			}
			set
			{
				settings.editRunInBackground = value;
			}
		}

		public bool editSplashScreenShow
		{
			get
			{
				return settings.editSplashScreenShow;
			}
			set
			{
				settings.editSplashScreenShow = value;
			}
		}

		public bool editDisplayResolutionDialog
		{
			get
			{
				return settings.editDisplayResolutionDialog;
			}
			set
			{
				settings.editDisplayResolutionDialog = value;
			}
		}

		public bool editGpuSkinning
		{
			get
			{
				return settings.editGpuSkinning;
			}
			set
			{
				settings.editGpuSkinning = value;
			}
		}

		public bool editIcons
		{
			get
			{
				return settings.editIcons;
			}
			set
			{
				settings.editIcons = value;
			}
		}
		#endregion
		//****************************************************************************//

		#region Destroy
		private void OnApplicationQuit()
		{
			// Cleared so the next play session reads the user and assist values from settings
			// again.
			_runtimeUser = null;
			_runtimeCollaborative = null;
		}

		private void Awake()
		{
			// Subscribed before anything else, so camera changes during startup reach
			// XRCameraChange. The handler is removed in OnDestroy.
			XRCamera.OnChange += XRCameraChange;
			
			// Only the first Awake of a run reads settings; later players reuse the stored user.
			if (_runtimeUser == null)
			{
				if (settings == null)
				{
					// With no settings there is no user to select, so the application is asked to
					// quit and the exception ends Awake.
					ZALRAZO.Unity.PlayMode.Quit();
					throw new Exception("Missing XRSettings ◀ Application will be STOPPED as soon as possible");
				}

				_runtimeUser = settings.user;
			}
			
			if (_runtimeCollaborative == null)
			{
				_runtimeCollaborative = settings.assist;
			}

			if (PlayMode.application.isPlaying)
			{
				var playerLoop = ReplayManager.GetOrCreateInstance();
				var notifyManager = NotifyManager.GetOrCreateInstance(true);
				ZALRAZO.Unity.License.ApplicationLicense license = License.License<License.ApplicationLicense>.instance;
				
				if (license != null)
				{
					// The product-name callback is replaced, while the target and check handlers
					// are added with +=, so each Awake in play mode adds another handler.
					license.OnGetProductName = () => { return XREnvironment.productName; };
					// The license target is the runtime user's name in lowercase; for example,
					// XRUser.Cave gives "cave".
					license.OnGetLicenceTarget += () => { return _runtimeUser.Value.ToString().ToLower(); };
					license.OnLicenceDataCheck += (ZALRAZO.License.LicenseData data) =>
					{
						// The result starts as INVALID and becomes VALID only when the license
						// flag for the runtime user is set. For example, a Cave runtime user with
						// data.cave false stays INVALID.
						ZALRAZO.License.LicenseCheck check = ZALRAZO.License.LicenseCheck.INVALID;
						if (_runtimeUser == XRUser.Classic && data.classic)
						{
							check = ZALRAZO.License.LicenseCheck.VALID;
						}
						else if (_runtimeUser == XRUser.Cave && data.cave)
						{
							check = ZALRAZO.License.LicenseCheck.VALID;
						}
						else if (_runtimeUser == XRUser.Rift && data.rift)
						{
							check = ZALRAZO.License.LicenseCheck.VALID;
						}
						else if (_runtimeUser == XRUser.Vive && data.vive)
						{
							check = ZALRAZO.License.LicenseCheck.VALID;
						}

						return check;
					};
				}
			}

			// Only the matching rig ends up active. Turning it off and on again makes its disable
			// and enable callbacks run even if it was already active.
			OnUserChange(_runtimeUser.Value);
			GetUser(_runtimeUser.Value).SetActive(false);
			GetUser(_runtimeUser.Value).SetActive(true);
			OnAssistChange(_runtimeCollaborative.Value);

		}

		private void OnDestroy()
		{
			XRCamera.OnChange -= XRCameraChange;
		}
		#endregion
		//****************************************************************************//

		#region Update

		public GameObject root;
		public GameObject classic;
		public GameObject cave;
		public GameObject rift;
		public GameObject vive;
		public GameObject assistant;
		public GameObject ui;
		
		/// <summary>
		/// Set by OnAfterDeserialize, so the reapply branch of OnValidate runs only after the
		/// inspector has deserialized this component.
		/// </summary>
		private bool updateAfterDeserialize = false;

		private void OnValidate()
		{
			// Needs both an active object and a pending deserialization; otherwise the else branch
			// clears _settings so the next access resolves it again, and resets root's local
			// transform.
			if (gameObject.activeInHierarchy && updateAfterDeserialize)
			{
				if (_settings != null)
				{
					OnUserChange(settings.user);
					OnAssistChange(settings.assist);
				}

				// Editor-only step: looks up ApplyPlayerSettings on the XRPlayerEditor type by
				// reflection and calls it with the current user and this player.
				if (_settings != null && editPlayerSettings && PlayMode.isEditor && !PlayMode.application.isPlaying)
				{
					if (applyPlayerSettingsMethod == null)
					{
						foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
						{
							foreach (Type type in assembly.GetTypes())
							{
								if (type.FullName.Contains("XRPlayerEditor"))
								{
									applyPlayerSettingsMethod = type.GetMethod("ApplyPlayerSettings", BindingFlags.NonPublic | BindingFlags.Static);
									if (applyPlayerSettingsMethod != null)
									{
										break;
									}
								}
							}
						}
					}
					if (applyPlayerSettingsMethod != null)
					{
						applyPlayerSettingsMethod.Invoke(null, new object[] { user, this } );
					}
					else
					{
						Debug.LogWarningFormat("XRPlayerEditor.ApplyPlayerSettings not found in ANY assembly !", user);
					}
				}
				// Cleared so later OnValidate calls without a new deserialization take the else
				// branch.
				updateAfterDeserialize = false;
			}
			else
			{
				_settings = null;
				if (root)
				{
					if (root.transform.localPosition != Vector3.zero)
						root.transform.localPosition = Vector3.zero;

					if (root.transform.localRotation != Quaternion.identity)
						root.transform.localRotation = Quaternion.identity;
				}
			}
		}

		/// <summary>
		/// Listener of PlayerType event.
		/// </summary>
		/// <param name="userType"> PlayerType user or UI. </param>
		public void OnUserChange(XRUser userType)
		{
			// Each assigned rig is active only when it matches userType; unassigned rigs are
			// skipped.
			if (classic)
			{
				classic.SetActive(userType == XRUser.Classic);
			}
			if (cave)
			{
				cave.SetActive(userType == XRUser.Cave);
			}
			if (rift)
			{
				rift.SetActive(userType == XRUser.Rift);
			}
			if (vive)
			{
				vive.SetActive(userType == XRUser.Vive);
			}
			// Recomputes the eye mask of the assist cameras from the XRCamera components under
			// this object.
			if (editEyeMask)
			{
				XRCameraChange(GetComponentsInChildren<XRCamera>().ToList<XRCamera>().AsReadOnly());
			}

			// The license check runs only while this player is active in the hierarchy. It
			// requires the selected rig to carry an IUser component.
			if (gameObject.activeInHierarchy)
			{
				GameObject gameObject = GetUser(userType);
				if ((bool)gameObject)
				{
					gameObject.GetComponent<IUser>().CheckLicense();
				}
			}
		}

		/// <summary>
		/// Listener of PlayerAssistCollaborative event.
		/// </summary>
		/// <param name="assist"> enable/disable UI. </param>
		public void OnAssistChange(bool assist)
		{
			if (assistant)
			{
				assistant.SetActive(assist);
			}
			if (ui)
			{
				// Expects ui to carry a UIRoot, and shows or hides only that root's screen object.
				ui.GetComponent<UIRoot>().screen.gameObject.SetActive(assist);
			}
		}

		public GameObject GetUser()
		{
			// Returns null while settings cannot be resolved.
			GameObject user = null;
			if (settings != null)
			{
				user = GetUser(this.user);
			}
			return user;
		}

		public GameObject GetUser(XRUser userType)
		{
			switch (userType)
			{
				case XRUser.Classic:
					return classic;
				case XRUser.Cave:
					return cave;
				case XRUser.Rift:
					return rift;
				case XRUser.Vive:
					return vive;
				// Any XRUser value other than the four listed gives null.
				default:
					return null;
			}
		}

		public void OnBeforeSerialize()
		{

		}

		public void OnAfterDeserialize()
		{
			// Only raises a flag here; the actual work is done later in OnValidate.
			updateAfterDeserialize = true;
		}

		private void XRCameraChange(ReadOnlyCollection<XRCamera> cameras)
		{
			List<Camera> assistCameras = new List<Camera>();

			foreach (XRCamera xrCamera in cameras)
			{
				// Only cameras that render to the Assist target are passed on.
				if (xrCamera.renderTo == XRCamera.Type.Assist)
				{
					assistCameras.Add(xrCamera.camera);
				}
			}

			AssistCameraChange(assistCameras);
		}

		private void AssistCameraChange(List<Camera> cameras)
		{
			// The Cave user sends assist cameras to both eyes, and every other user to none. A
			// camera already using the mask is left untouched.
			StereoTargetEyeMask mask = StereoTargetEyeMask.None;
			if (user == XRUser.Cave)
			{
				mask = StereoTargetEyeMask.Both;
			}

			foreach (Camera camera in cameras)
			{
				if (camera.stereoTargetEye != mask)
				{
					camera.stereoTargetEye = mask;
				}
			}
		}


		#endregion
		//****************************************************************************//




	}
}
