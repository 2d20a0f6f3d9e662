// Stand-in for SteamVR (Valve.VR): SteamVR_TrackedObject, a tracked device's pose driver. No headset is here: its
// isValid (the device sends valid poses) is plain state the host sets.
using UnityEngine;

namespace Valve.VR
{
	public class SteamVR_TrackedObject : MonoBehaviour
	{
		public bool isValid { get; set; }
	}
}
