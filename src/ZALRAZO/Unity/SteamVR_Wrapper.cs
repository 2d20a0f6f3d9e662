using UnityEngine;
using Valve.VR;

namespace ZALRAZO.Unity
{
	/// <summary>
	/// SteamVR behind ISteamVR_Wrapper (a component on the Vive rig root): the hand controllers
	/// are the rightmost and leftmost SteamVR controllers, their buttons and axes are read through
	/// SteamVR_Controller, and the headset fade is SteamVR_Fade.
	/// </summary>
	public class SteamVR_Wrapper : MonoBehaviour, ISteamVR_Wrapper
	{
		public int right
		{
			get { return SteamVR_Controller.GetDeviceIndex(SteamVR_Controller.DeviceRelation.Rightmost); }
		}

		public int left
		{
			get { return SteamVR_Controller.GetDeviceIndex(SteamVR_Controller.DeviceRelation.Leftmost); }
		}

		/// <summary>
		/// The right then the left controller; a side with no controller is left out.
		/// </summary>
		public int[] controllerIndices
		{
			get
			{
				int r = right;
				int l = left;
				if (r < 0)
				{
					return l < 0 ? new int[0] : new int[] { l };
				}
				return (l < 0 || l == r) ? new int[] { r } : new int[] { r, l };
			}
		}

		public bool DeviceExists(int index)
		{
			return IsIndex(index) && SteamVR_Controller.Input(index).connected;
		}

		public Vector2 GetAxis(int index, VRSteam.EVRButtonId button)
		{
			return DeviceExists(index) ? SteamVR_Controller.Input(index).GetAxis((EVRButtonId)button) : Vector2.zero;
		}

		public bool GetPress(int index, VRSteam.EVRButtonId button)
		{
			return DeviceExists(index) && SteamVR_Controller.Input(index).GetPress((EVRButtonId)button);
		}

		public bool GetPressDown(int index, VRSteam.EVRButtonId button)
		{
			return DeviceExists(index) && SteamVR_Controller.Input(index).GetPressDown((EVRButtonId)button);
		}

		public bool GetPressUp(int index, VRSteam.EVRButtonId button)
		{
			return DeviceExists(index) && SteamVR_Controller.Input(index).GetPressUp((EVRButtonId)button);
		}

		public void HapticFeedback(int index, ushort durationMicroSec)
		{
			if (DeviceExists(index))
			{
				SteamVR_Controller.Input(index).TriggerHapticPulse(durationMicroSec);
			}
		}

		public void Fade(Color color, float duration, bool fadeOverlay)
		{
			SteamVR_Fade.Start(color, duration, fadeOverlay);
		}

		static bool IsIndex(int index)
		{
			return index >= 0 && index < SteamVR_Controller.MaxDeviceCount;
		}
	}
}
