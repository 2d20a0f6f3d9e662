namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// A target that devices point at and interact with (element of IUserDevice.activeTargets).
	/// </summary>
	public interface ITargetInteractive : IUserTarget
	{
	}
}
