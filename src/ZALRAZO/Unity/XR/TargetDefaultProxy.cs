/*
 * Implements ITargetDefault by routing its interface members to the inherited TargetBaseProxy
 * members. This lets a proxy object stand in for the ITargetDefault held in target.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Profiling;

namespace ZALRAZO.Unity.XR {
	[AddComponentMenu("ZALRAZO/Target/Default Proxy (TargetDefaultProxy) [ITargetDefault]")]
	public class TargetDefaultProxy : Generic.TargetBaseProxy<ITargetDefault>, ITargetDefault {

		bool IUserTarget.OnPointer(PointerEvent pointer, IUserDevice userDevice) {
			return OnPointer(pointer, userDevice);
		}

		/// <summary>
		/// Calls TargetBaseProxy.OnInteract, which forwards to target and does nothing while target
		/// is null.
		/// </summary>
		void IUserTarget.OnInteract(IUserDevice userDevice) {
			OnInteract(userDevice);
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

		/// <summary>
		/// Maps IActivable.active onto the class's own active member.
		/// </summary>
		bool IActivable.active {
			get {
				return active;
			}
			set {
				active = value;
			}
		}
	}
}
