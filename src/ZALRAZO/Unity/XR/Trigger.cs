/*
 * A zone that reports the user through UnityEvents instead of blocking them. Each OnCollision call
 * assigns attachedUser, whose setter fires Exit, Enter or Move depending on whether the reported
 * user changed. Update then fires Stay every frame while isInside is true.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR {

	[AddComponentMenu("ZALRAZO/Environment/Trigger [IUserWall]")]
	public class Trigger: MonoBehaviour, IUserWall {

		[Serializable]
		public class OnTriggerType: UnityEvent<IUser> {
		}

		public OnTriggerType OnTriggerEnter;
		public OnTriggerType OnTriggerExit;
		public OnTriggerType OnTriggerMove;
		public OnTriggerType OnTriggerStay;

		/// <summary>
		/// Whether the user is inside the trigger zone.
		/// </summary>
		bool _isInside;

		/// <summary>
		/// Whether the user is inside the trigger zone.
		/// </summary>
		public bool isInside {
			get {
				return _isInside;
			}
		}

		BoxCollider boxCollider;
		Vector3 ptOnBounds;

		IUser _attachedUser;
		public IUser attachedUser {
			get {
				return _attachedUser;
			}
			set {
				if (_attachedUser != value) {
					// For example, null then A fires Enter(A). A then A fires Move(A). A then B
					// fires Exit(A) and then Enter(B). A then null fires Exit(A).
					if (_attachedUser != null && OnTriggerExit != null) {
						OnTriggerExit.Invoke(_attachedUser);
						// _isInside changes only when the matching event field is non-null, so a
						// null Exit or Enter field leaves the flag as it was.
						_isInside = false;
					}
					_attachedUser = value;
					if (_attachedUser != null && OnTriggerEnter != null) {
						OnTriggerEnter.Invoke(_attachedUser);
						_isInside = true;
					}
				}
				else {
					if (_attachedUser != null && OnTriggerMove != null) {
						OnTriggerMove.Invoke(_attachedUser);
					}
				}
			}
		}

		void Start() {
			boxCollider = GetComponent<BoxCollider>();
		}

		void Update() {
			// Both isInside and a user are required, so Stay runs only between an Enter and the
			// next Exit.
			if (attachedUser != null && isInside && OnTriggerStay != null) {
				OnTriggerStay.Invoke(_attachedUser);
			}
		}

		void OnDrawGizmos() {
			if (attachedUser != null && boxCollider != null) {
				Color color = Color.red;
				color.a = 0.8f;
				float size = 0.05f;

				Gizmos.color = color;
				Gizmos.DrawSphere(ptOnBounds, size);
			}
		}

		/// <summary>
		/// Only records the user, which drives the events above, and unlike Wall it returns false.
		/// </summary>
		public bool OnCollision(IUser user, RaycastHit hit) {
			attachedUser = user;
			return false;
		}

		/// <summary>
		/// Always zero.
		/// </summary>
		public float friction {
			get {
				return 0;
			}
		}

		Transform IGameObject.transform {
			get {
				return transform;
			}
		}

		GameObject IGameObject.gameObject {
			get {
				return gameObject;
			}
		}

		bool IGameObject.enabled {
			get {
				return enabled;
			}
			set {
				enabled = value;
			}
		}
	}
}
