/*
 * Checks a raycast hit against a maximum slope angle and handles each teleport state.
 */
namespace ZALRAZO.Unity.XR
{
	using UnityEngine;

	public interface IUserTeleportation : IGameObject
	{
		/// <summary>
		/// The hit is passed by ref, so an implementation may change it.
		/// </summary>
		bool AllowTeleportation (IUser user, ref RaycastHit hit, float maximumSlopeAngle);
		void ManageTeleportation (Teleport.State state, IUser user, Vector3 position);
	}
}
