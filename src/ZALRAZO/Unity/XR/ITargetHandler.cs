namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Target of the handler device (DeviceHandler), which can catch and throw it.
	/// </summary>
	public interface ITargetHandler : ITargetInteractive
	{
	}
}
