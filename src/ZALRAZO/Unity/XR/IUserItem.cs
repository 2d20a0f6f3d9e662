/*
 * Marks a game object tied to a user that can be reassigned.
 */
namespace ZALRAZO.Unity.XR
{
	using UnityEngine;

	public interface IUserItem : IGameObject
	{
		IUser activeUser { get; set; }
	}
}
