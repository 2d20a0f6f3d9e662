namespace ZALRAZO.Unity
{
	using UnityEngine;
	using VRSteam;

	/// <summary>
	/// Thin wrapper over the SteamVR calls (a component on the Vive rig), so input code can work
	/// with that device through this contract.
	/// </summary>
	public interface ISteamVR_Wrapper
	{
		/// <summary>
		/// Tracked device indices of the hand controllers.
		/// </summary>
		int[] controllerIndices { get; }
		int right { get; }
		int left { get; }

		bool DeviceExists(int index);

		/// <summary>
		/// x and y of the axis button (k_EButton_Axis0: pad, k_EButton_Axis1: trigger in x).
		/// </summary>
		Vector2 GetAxis(int index, EVRButtonId button);
		bool GetPress(int index, EVRButtonId button);
		bool GetPressDown(int index, EVRButtonId button);
		bool GetPressUp(int index, EVRButtonId button);

		void HapticFeedback(int index, ushort durationMicroSec);

		/// <summary>
		/// Fades the headset view to color over duration seconds.
		/// </summary>
		void Fade(Color color, float duration, bool fadeOverlay);
	}
}
