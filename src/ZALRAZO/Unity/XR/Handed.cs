namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Dominant hand of a player.
	/// </summary>
	public enum Handed
	{
		Right,
		Left,
	}
}
