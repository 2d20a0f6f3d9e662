namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// What turns the body of a tracked user.
	/// </summary>
	public enum BodyOrientation
	{
		Head,
		Hands,
	}
}
