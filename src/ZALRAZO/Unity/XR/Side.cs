namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Hand side. RIGHT/right and LEFT/left are the spellings some callers use for the same
	/// values.
	/// </summary>
	public enum Side
	{
		Right = 0,
		Left = 1,
		Any = 2,

		RIGHT = Right,
		right = Right,
		LEFT = Left,
		left = Left,
	}
}
