namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Where the tracking ground is taken from: the tracking system centre or a tracked target.
	/// </summary>
	public enum GroundOrigin
	{
		SystemCenter,
		TrackedTarget,
	}
}
