namespace ZALRAZO.Unity.XR
{
	public partial class Teleporter
	{
		/// <summary>
		/// A collider the teleport arc passes through while the component is active.
		/// </summary>
		public interface IPassThrough : IActivable
		{
		}
	}
}
