namespace ZALRAZO.Unity.VRSteam
{
	/// <summary>
	/// Controller button ids of SteamVR (same values as Valve.VR.EVRButtonId), so that input code
	/// reaches SteamVR only through ISteamVR_Wrapper.
	/// </summary>
	public enum EVRButtonId
	{
		k_EButton_System = 0,
		k_EButton_ApplicationMenu = 1,
		k_EButton_Grip = 2,
		k_EButton_Axis0 = 32,
		k_EButton_Axis1 = 33,
	}
}
