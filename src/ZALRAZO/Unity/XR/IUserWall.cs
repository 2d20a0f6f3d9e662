/*
 * A surface that reports friction and handles a user's collision with it.
 */
namespace ZALRAZO.Unity.XR
{
	using UnityEngine;

	public interface IUserWall : IGameObject
	{
		float friction { get; }
		bool OnCollision (IUser user, RaycastHit hit);
	}
}
