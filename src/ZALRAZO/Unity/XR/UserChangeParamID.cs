namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Index of each parameter of the "user_change" message sent by a user.
	/// </summary>
	public enum UserChangeParamID
	{
		/// <summary>
		/// bool: true when the user is enabled, false when disabled.
		/// </summary>
		status = 0,
	}
}
