/*
 * An abstract target that turns pointer and interaction calls into inspector-assigned UnityEvents.
 * Pointer calls raise the general _OnPointer event and then Enter, Stay or Exit. Interaction calls
 * raise action or release events based on which buttons went down.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR {
	public abstract class TargetBaseEvent: TargetBase, IActivable {

		public UnityEvents.OnInteractType OnActionDown;
		public UnityEvents.OnInteractType OnReleaseDown;

		public UnityEvent OnEnter;
		public UnityEvent OnExit;
		public UnityEvent OnStay;

		public UnityEvents.OnPointerType _OnPointer;
		public UnityEvents.OnInteractType _OnInteract;

		[SerializeField]
		private bool _active = true;

		public virtual bool active {
			get {
				return _active;
			}
			set {
				_active = value;
			}
		}

		/// <summary>
		/// Hands this game object to the device's active user on the device's side. Release passes
		/// only that side.
		/// </summary>
		public virtual void Grab(IUserDevice sender) {
			sender.activeUser.Grab(sender.side, gameObject);
		}

		public virtual void Release(IUserDevice sender) {
			sender.activeUser.Release(sender.side);
		}

		/// <summary>
		/// _OnPointer is always invoked before the per-type event, and any other pointer value
		/// reaches only _OnPointer. The base version returns false.
		/// </summary>
		public virtual bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null) {
			_OnPointer.Invoke(pointer, userDevice);
			switch (pointer) {
				case PointerEvent.ENTER: {
						OnEnter.Invoke();
						break;
					}
				case PointerEvent.STAY: {
						OnStay.Invoke();
						break;
					}
				case PointerEvent.EXIT: {
						OnExit.Invoke();
						break;
					}
			}

			return false;
		}

		public virtual void OnInteract(IUserDevice userDevice) {
			// Does nothing when there is no device or the device has no active user. Action1 and
			// Action2 are checked separately, so both events can fire in one call.
			if (userDevice != null && userDevice.activeUser != null) {
				bool wasClicked = userDevice.input.buttonDown.Contains(ButtonID.Action1);
				bool wasReleased = userDevice.input.buttonDown.Contains(ButtonID.Action2);
				if (wasClicked) {
					OnActionDown.Invoke(userDevice);
				}
				if (wasReleased) {
					OnReleaseDown.Invoke(userDevice);
				}
			}
		}
	}
}
