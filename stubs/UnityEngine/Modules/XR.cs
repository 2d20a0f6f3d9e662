// Stand-in for the Unity engine (UnityEngine.XR): XRSettings; no headset here, the values are only held.
namespace UnityEngine.XR
{
	public static class XRSettings
	{
		public static bool showDeviceView { get; set; } = true;
	}
}
