namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Target of the default pointing devices (DeviceDefault, DeviceDefaultEvent).
	/// </summary>
	public interface ITargetDefault : ITargetInteractive
	{
	}
}
