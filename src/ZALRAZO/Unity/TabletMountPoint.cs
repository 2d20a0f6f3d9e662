/*
 * Holds a single range value, 5 by default, with no behaviour.
 */
using UnityEngine;

namespace ZALRAZO.Unity {
	public class TabletMountPoint : MonoBehaviour {
		public float range = 5f;
	}
}
