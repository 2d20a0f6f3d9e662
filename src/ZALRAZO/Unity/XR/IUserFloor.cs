/*
 * A teleport surface that also reports whether users can walk on it.
 */
namespace ZALRAZO.Unity.XR
{
	public interface IUserFloor : IUserTeleportation, IGameObject
	{
		bool isWalkable { get; }
	}
}
