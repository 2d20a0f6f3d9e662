using UnityEngine;

namespace ZALRAZO.Unity.XR.Generic {
	public partial class TargetBaseProxy<T> : TargetBase where T: IUserTarget {

		/// <summary>
		/// Selects which object, the target, the proxy, both or neither, is highlighted.
		/// </summary>
		public enum HighlightMode {
			NoHighlight,
			HighlightTarget,
			HighlightProxy,
			HighlightBoth,
		}

		/// <summary>
		/// Game object that gets highlighted whenever a HighlightTarget trigger occurs.
		/// </summary>
		public GameObject interactiveTarget;

		private T _target = default(T);

		/// <summary>
		/// The target.
		/// </summary>
		public T target {
			get {
				return _target;
			}
			set {
				_target = value;
			}
		}

		/// <summary>
		/// The highlight mode.
		/// </summary>
		public HighlightMode highlightMode = HighlightMode.HighlightTarget;

		/// <summary>
		/// Whether the highlight should affect the children renderers as well..
		/// </summary>
		public bool highlightChildren = true;

		/// <summary>
		/// Forwards the interaction to the wrapped target and does nothing while no target is
		/// assigned.
		/// </summary>
		public void OnInteract(IUserDevice userDevice) {
			if (target != null) {
				target.OnInteract(userDevice);
			}
		}
	}
}
