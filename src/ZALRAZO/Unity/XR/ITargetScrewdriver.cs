namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Target of the screwdriver device (DeviceScrewdriver raycasts for it and calls OnInteract on
	/// it each frame); Screw implements it.
	/// </summary>
	public interface ITargetScrewdriver : ITargetInteractive
	{
	}
}
