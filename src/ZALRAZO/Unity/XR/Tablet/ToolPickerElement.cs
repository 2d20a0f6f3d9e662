using System.Reflection;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.Snapping;
using Logs = ZALRAZO.Unity.XR.Snapping.Logs;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Tablet {
	/// <summary>
	/// Tablet button that hands an existing device or tool to the user's hand.
	/// </summary>
	public class ToolPickerElement : UIAdvancedButton {
		[Required]
		public DeviceBase device;
		public bool changeDeviceParent = true;
		private ITargetInteractive _target;
		private UITopUIs _uiTopUIs;
		public bool targetActive {
			get {
				if(_target != null)
					return _target.active;

				return false;
			}
		}

		/// <summary>
		/// The button hides itself when there is no device; a device without ITargetInteractive
		/// leaves _target null and is set up as an active one.
		/// </summary>
		public void Init(UITopUIs uiTopUIs) {
			_uiTopUIs = uiTopUIs;
			if(device != null) {
				_target = device.GetComponent<ITargetInteractive>();
				if(_target == null || _target.active) {
					var deviceBase = device.GetComponent<DeviceBase>();
					var type = deviceBase.GetType();
					// Hands the popup host to a device field named uiTopUIs, public or private,
					// only if that field exists and is still empty.
					var field = type.GetField("uiTopUIs", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if(field != null) {
						var value = field.GetValue(deviceBase);
						if(value == null)
							field.SetValue(deviceBase, _uiTopUIs);
					}
				}
				else gameObject.SetActive(false);
			}
			else {
				gameObject.SetActive(false);
			}
		}

		public virtual void GrabDevice(IUserDevice userDevice) {
			// Loggers are started on demand so the selection below is recorded.
			if(!SnappingOptions.instance.loggersStarted)
				SnappingOptions.instance.StartLoggers();

			// Without an interactive target the device is grabbed directly; otherwise the trigger
			// press is simulated on the target.
			if(_target == null) {
				SnappingOptions.instance.logEventsManager.AddElement(UITablet.logEventHash, string.Format("Sélection de l'outil {0} depuis la tablette", device.name));
				SnappingOptions.instance.complexityManager.ValidateComplexityObject(device.transform, 1f, Logs.ComplexityType.resting, string.Format("Sélection de l'outil {0} depuis la tablette", device.name));
				userDevice.activeUser.Grab(userDevice.side, device.gameObject, true, true);
			}
			else {
				SnappingOptions.instance.logEventsManager.AddElement(UITablet.logEventHash, string.Format("Sélection de l'outil {0} depuis la tablette", _target.transform.name));
				SnappingOptions.instance.complexityManager.ValidateComplexityObject(device.transform, 1f, Logs.ComplexityType.resting, string.Format("Sélection de l'outil {0} depuis la tablette", _target.transform.name));
				_target.OnPointer(PointerEvent.down, userDevice);
				userDevice.input.buttonDown.Add(ButtonID.TRIGGER_CLASSIC);
				// The hand tools are taken with the grip; it is pressed for this call only, so the tool does not read it as a release.
				var buttonDown = userDevice.input.buttonDown;
				bool gripAdded = buttonDown.Add(ButtonID.grip);
				_target.OnInteract(userDevice);
				if(gripAdded) buttonDown.Remove(ButtonID.grip);
			}
		}
	}
}
