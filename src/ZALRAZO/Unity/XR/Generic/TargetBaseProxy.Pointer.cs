using UnityEngine;

namespace ZALRAZO.Unity.XR.Generic {
	public partial class TargetBaseProxy<T> {

		[SerializeField]
		private bool _active = true;

		/// <summary>
		/// The proxy takes pointers only while active and while its target is.
		/// </summary>
		public bool active {
			get {
				return _active && (target == null || target.active);
			}
			set {
				_active = value;
			}
		}

		/// <summary>
		/// Forwards the pointer event to the target. When the target takes it, entering and
		/// leaving highlight the objects that highlightMode names: the target and/or this proxy
		/// (the pointing device already highlights the proxy it points at).
		/// </summary>
		public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null) {
			bool handled = false;
			if (target != null && active) {
				handled = target.OnPointer(pointer, userDevice);
			}

			if (handled) {
				switch (pointer) {
					case PointerEvent.Enter:
						SetHighlight(true, userDevice);
						break;
					case PointerEvent.Exit:
						SetHighlight(false, userDevice);
						break;
				}
			}
			return handled;
		}

		private void SetHighlight(bool on, IUserDevice userDevice) {
			if (NotifyManager.highlight == null) {
				return;
			}

			GameObject targetObject = interactiveTarget;
			if (targetObject == null && target != null) {
				targetObject = target.gameObject;
			}

			bool highlightTarget = highlightMode == HighlightMode.HighlightTarget || highlightMode == HighlightMode.HighlightBoth;
			if (highlightTarget && targetObject != null && targetObject != gameObject) {
				if (on) {
					Highlight.Color color = userDevice != null ? userDevice.highlightColor : Highlight.Color.Selected;
					NotifyManager.highlight.On(targetObject, color, highlightChildren, true);
				} else {
					NotifyManager.highlight.Off(targetObject);
				}
			}
		}
	}
}
