/*
 * An animation that is played and then reverted for a user's hand on a given side.
 */
namespace ZALRAZO.Unity.XR
{
	public interface IUserAnimation : IGameObject
	{
		void Play (Side side, IUser user);
		void Revert (Side side, IUser user);
	}
}
