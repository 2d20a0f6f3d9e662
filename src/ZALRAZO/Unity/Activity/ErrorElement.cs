/*
 * Marks one anomaly the user has to find. It carries the ErrorData, the help diameter and
 * click-delay length that the activity reads, and a camera offset plus a capture routine for
 * screenshots. When selection is allowed, the left trigger validates the element in one of two
 * ways. With click delay off, OnInteract validates it immediately. With click delay on, the
 * trigger must be held on the element for clickDelayTimer seconds across OnPointer's STAY events.
 * Validation sets selected, highlights the parent green, sends a clicked message and raises
 * OnClick with the error id.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using ZALRAZO.Utils.Extensions;
using ZALRAZO.Utils.Log;

using ZALRAZO.Utils;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity.Activity
{
	// Un élément que l'on doit trouver (point de couleur dans la scène)
	public class ErrorElement : MonoBehaviour, IScreenable, XR.ITargetDefault, XR.ITargetInteractive, XR.IUserTarget, IGameObject, IActivable
	{
		[SerializeField]
		private bool _active = true;

		/// <summary>
		/// Full diameter; the activity triggers help at half of it (helpToggleRadius) and uses the
		/// whole value as the audio source's maximum distance.
		/// </summary>
		[SerializeField, Range(1f, 20f)]
		private float _helpToggleDiameter = 5f;

		[SerializeField, Range(1f, 5f)]
		private float _clickDelayTimer = 2f;

		/// <summary>
		/// Pending hold deadline per input device, with -1 meaning no hold is in progress, so each
		/// hand times its own hold.
		/// </summary>
		protected Dictionary<XR.IControllerInput, XR.ClickEventData> _clickEvents = new Dictionary<XR.IControllerInput, XR.ClickEventData>();


		[SerializeField, Range(-10f, 10f)]
		protected float _up = 1f;
		[SerializeField, Range(-10f, 10f)]
		protected float _right = 1f;
		[SerializeField, Range(-10f, 10f)]
		protected float _forward = 1f;


		/// <summary>
		/// Resolution used by CaptureImage.
		/// </summary>
		private int width = 512;
		private int height = 512;

		public bool active
		{
			get { return _active; }
			set { _active = value; }
		}
		public float helpToggleDiameter { get { return _helpToggleDiameter; } }
		public float clickDelayTimer { get { return _clickDelayTimer; } }
		public float helpToggleRadius { get { return _helpToggleDiameter/2.0f; } }

		public int familyHash
		{
			get { return errorData.familyData.hash; }
		}

		private bool _canBeSelectedByTheUser = false;
		private bool _useClickDelay = false;
		private bool _selected = false;

		public bool canBeSelectedByTheUser
		{
			get {
				return _canBeSelectedByTheUser; 
			}
			set {
				_canBeSelectedByTheUser = value;
			}
		}

		public bool useClickDelay
		{
			get {
				return _useClickDelay;
			}
			set { 
				_useClickDelay = value;
			}
		}

		/// <summary>
		/// Read-only from outside; only ValidateError sets it, and nothing here resets it.
		/// </summary>
		public bool selected
		{
			get { 
				return _selected;
			}
		}
		public ErrorData errorData;

		public float up { get { return _up; } }
		public float right { get { return _right; } }
		public float forward { get { return _forward; } }

		public Vector3 cameraOffset
		{
			get
			{
				return new Vector3(right, up, forward);
			}
		}

		/// <summary>
		/// Renders the screenshot camera once into a temporary 512x512 render texture with a 24-bit
		/// depth buffer and 8x antialiasing, then reads it into a mipmapped texture. It clears the
		/// camera target and the active render texture, releases the render texture and compresses
		/// the image. The camera must already be placed; nothing here moves it.
		/// </summary>
		public Texture2D CaptureImage(AutoScreenshot screenshot)
		{
			RenderTexture rt = new RenderTexture(width, height, 24);
			rt.antiAliasing = 8;
			rt.filterMode = FilterMode.Bilinear;
			screenshot.renderCamera.targetTexture = rt;

			Texture2D image = new Texture2D(width, height, TextureFormat.ARGB32, true);
			screenshot.renderCamera.Render();

			// ReadPixels reads from the active render texture, so rt has to be made active first.
			RenderTexture.active = rt;
			image.ReadPixels(new Rect(0, 0, width, height), 0, 0);

			screenshot.renderCamera.targetTexture = null;
			RenderTexture.active = null; // "just in case"
			rt.Release();

			image.Compress(true);

			return(image);
		}

		#region logger
		private static ZALRAZO.Utils.Log.ILogger _logger = null;
		public static ZALRAZO.Utils.Log.ILogger logger
		{
			get {
				// Resolved lazily; if no ILogging implementation is registered it stays null and
				// is retried on the next access.
				if (_logger == null)
				{
					ILogging logging = Implementator.Get<ILogging>();
					if (logging != null)
					{
						_logger = logging.Get("UnityLogger", "ACTIVITY");
					}
				}
				return _logger;
			}
		}

		/// <summary>
		/// Calls to these methods are removed at compile time unless DEBUG_ACTIVITY is defined.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG_ACTIVITY")]
		public static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_ACTIVITY")]
		public static void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_ACTIVITY")]
		public static void LogError(string format, params object[] paramList)
		{
			logger.Error(format, paramList);
		}
		#endregion

		/// <summary>
		/// Returns whether the pointer validly targets this element, which is always false while
		/// selection is off. With click delay on and the element not yet selected, ENTER and EXIT
		/// reset the device's hold, EXIT also hides that hand's delay indicator, and STAY drives
		/// the hold.
		/// </summary>
		public bool OnPointer(XR.PointerEvent pointer, XR.IUserDevice userDevice = null)
		{
			bool validPointer = false;

			if (canBeSelectedByTheUser)
			{
				validPointer |= XR.Target.ValidateInteraction(pointer, this, typeof(XR.ITargetDefault), userDevice);

				if (_useClickDelay && validPointer && !_selected)
				{
					switch (pointer)
					{
						case XR.PointerEvent.ENTER: // Premier passage du rayon
							_clickEvents.SetClickEventTime(userDevice, -1f);
							break;
						case XR.PointerEvent.STAY: // Déjà passé une fois (étrange)
							OnInteractionStay(userDevice);
							break;
						case XR.PointerEvent.EXIT: // Le rayon quitte
							_clickEvents.SetClickEventTime(userDevice, -1f);

							XR.ClickDelayInstances.instance.GetClickDelay(userDevice.activeUser, userDevice.side).SetActive(false);
							break;
						default:
							break;
					}
				}
			}
			return validPointer;
		}

		/// <summary>
		/// On the first frame the trigger is held, stores a deadline of now plus clickDelayTimer
		/// and shows the indicator. Later frames show progress until the deadline passes, then
		/// validate, and releasing the trigger resets the hold. With a delay of 2 and a press at
		/// t=10, the deadline is 12, and at t=11 progress is (11 - (12 - 2)) / 2 = 0.5.
		/// </summary>
		private void OnInteractionStay(XR.IUserDevice userDevice = null)
		{
			if (userDevice.input.buttonPressed.Contains(XR.ButtonID.LEFT_TRIGGER))
			{
				if (_clickEvents.GetClickEventTime(userDevice) == -1f)
				{
					_clickEvents.SetClickEventTime(userDevice, Time.time + _clickDelayTimer);
					XR.ClickDelayInstances.instance.GetClickDelay(userDevice.activeUser, userDevice.side).SetActive(true, XR.ClickDelay.DisplayType.ACTIVATION);
				}
				else if (Time.time >= _clickEvents.GetClickEventTime(userDevice))
				{
					XR.ClickDelayInstances.instance.GetClickDelay(userDevice.activeUser, userDevice.side).SetProgress(1f);
					_clickEvents.SetGrabEventSide(userDevice);
					XR.ClickDelayInstances.instance.GetClickDelay(userDevice.activeUser, userDevice.side).SetActive(false);

					ValidateError();
				}
				else
				{
					float progress = (Time.time - (_clickEvents.GetClickEventTime(userDevice) - _clickDelayTimer)) / (_clickDelayTimer);
					XR.ClickDelayInstances.instance.GetClickDelay(userDevice.activeUser, userDevice.side).SetProgress(progress, userDevice.activeHit.point);
				}
			}
			else
			{
				XR.ClickDelayInstances.instance.GetClickDelay(userDevice.activeUser, userDevice.side).SetActive(false);
				_clickEvents.SetClickEventTime(userDevice, -1f);
			}
		}

		/// <summary>
		/// Immediate path, taken only when click delay is off, the element is not selected, the
		/// device validates and the left trigger went down this frame.
		/// </summary>
		public void OnInteract(XR.IUserDevice userDevice)
		{
			if (canBeSelectedByTheUser)
			{
				if (!_useClickDelay && !_selected && XR.Target.ValidateDevice(this, typeof(XR.ITargetDefault), userDevice)
				&& userDevice.input.buttonDown.Contains(XR.ButtonID.LEFT_TRIGGER))
				{
					ValidateError();
				}
			}
		}

		private void ValidateError()
		{
			_selected = true;
			XR.NotifyManager.highlight.On(transform.parent.gameObject, XR.Highlight.Color.GREEN, true, true);

			XR.NotifyManager.SendMessage(this, "clicked");

			if (OnClick != null)
			{
				OnClick(errorData.id);
			}
		}

		/// <summary>
		/// Raised with errorData.id when the element is validated; skipped when no listener is
		/// attached.
		/// </summary>
		public StringEvent OnClick;


		/// <summary>
		/// The explicit IGameObject members forward to the MonoBehaviour's own transform,
		/// gameObject and enabled.
		/// </summary>
		Transform IGameObject.transform
		{
			get { return transform; }
		}

		GameObject IGameObject.gameObject
		{
			get { return gameObject; }
		}

		bool IGameObject.enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}
	}
}
