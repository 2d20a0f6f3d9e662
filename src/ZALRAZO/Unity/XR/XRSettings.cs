/*
 * Asset that stores the selected XRUser, whether the assistant is shown, and flags that gate
 * editor-side steps. XRPlayer reads and writes all of these through forwarding properties.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public class XRSettings : ScriptableObject
	{
		public XRUser user;
		public bool assist = true;

		public bool editPlayerSettings = true;
		public bool editEyeMask = true;
		public bool editVRDevice = true;
		public bool editApiRendering = true;
		public bool editRunInBackground = true;
		public bool editSplashScreenShow = true;
		public bool editDisplayResolutionDialog = true;
		public bool editGpuSkinning = true;
		public bool editIcons = true;
	}
}
