/*
 * A surface that users collide with: OnCollision always returns true, and friction comes from an
 * inspector value.
 */
using System;

using UnityEngine;

namespace ZALRAZO.Unity.XR {
	[AddComponentMenu("ZALRAZO/Environment/Wall [IUserWall]")]
	public class Wall : MonoBehaviour, IUserWall {

		/// <summary>
		/// Range limits only the inspector slider to 0–10. The friction setter accepts any value.
		/// </summary>
		[Range(0, 10)]
		public float _friction = 1;

		public float friction {
			get {
				return _friction;
			}
			set {
				_friction = value;
			}
		}

		public bool OnCollision(IUser user, RaycastHit hit) {
			return true;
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
