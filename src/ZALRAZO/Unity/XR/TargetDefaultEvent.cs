/*
 * Runs the base UnityEvent handling only when Target validation accepts the call for
 * ITargetDefault.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR {
	[AddComponentMenu("ZALRAZO/Target/Target with Unity Events (TargetDefaultEvent) [ITargetDefault]")]
	public class TargetDefaultEvent: TargetBaseEvent, ITargetDefault {

		public override bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null) {
			bool sendEvent = false;
			// sendEvent starts false, so it is simply the validation result. When that is false,
			// the events are skipped and false is returned.
			sendEvent = sendEvent || Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);
			if (sendEvent) {
				base.OnPointer(pointer, userDevice);
			}
			return sendEvent;
		}

		public override void OnInteract(IUserDevice userDevice = null) {
			// userDevice may be null by default, and validation decides whether the call goes
			// through.
			if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice)) {
				base.OnInteract(userDevice);
			}
		}

		Transform IGameObject.transform {
			get {
				return base.transform;
			}
		}

		GameObject IGameObject.gameObject {
			get {
				return base.gameObject;
			}
		}

		bool IGameObject.enabled {
			get {
				return base.enabled;
			}
			set {
				base.enabled = value;
			}
		}
	}
}
