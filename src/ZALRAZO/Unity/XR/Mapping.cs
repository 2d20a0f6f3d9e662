namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Input device layout read by UserInput.ReplayPostUpdate.
	/// </summary>
	public enum Mapping
	{
		KEYBOARD = 0,
		CARDBOARD = 1,
		XBOX360 = 2,
		PLAYSTATION_MOVE = 3,
		VIVE = 4,
		RIFT_TOUCH = 5,
	}
}
