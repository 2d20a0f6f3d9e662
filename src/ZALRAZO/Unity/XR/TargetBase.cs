/*
 * An empty MonoBehaviour that serves as the common base type for target components.
 */
using ZALRAZO.Unity.XR;

using UnityEngine;

namespace ZALRAZO.Unity.XR {
	public class TargetBase: MonoBehaviour {
	}
}
