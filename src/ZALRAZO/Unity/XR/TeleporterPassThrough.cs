/*
 * Implements Teleporter.IPassThrough, holding only a serialized active flag exposed through
 * IActivable.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR {
	public class TeleporterPassThrough: MonoBehaviour, Teleporter.IPassThrough {

		[SerializeField]
		private bool _active = true;

		bool IActivable.active {
			get {
				return _active;
			}
			set {
				_active = value;
			}
		}
	}
}
