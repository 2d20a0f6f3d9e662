/*
 * Lets an object be grabbed by a user on a given side, then released.
 */
namespace ZALRAZO.Unity.XR
{
	public interface IHandheld : IGameObject
	{
		void Grab (Side side, IUser user);

		void Release ();
	}
}
