namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Stick axis chosen by a swipe (Swapping.Swapper); Horizontal/Vertical name the same axes.
	/// </summary>
	public enum Axis
	{
		X = 0,
		Y = 1,
		Z = 2,

		Horizontal = X,
		Vertical = Y,
	}
}
