/*
 * Exposes a read-only side and settable ray and controller visibility.
 */
namespace ZALRAZO.Unity.XR
{
	public interface IVisualRay
	{
		Side side { get; }
		bool rayVisible { get; set; }
		bool controllerVisible { get; set; }
	}
}
