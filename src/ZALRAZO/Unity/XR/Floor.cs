using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Floor a user walks on and may teleport to, where its slope allows it.
	/// </summary>
	[AddComponentMenu("ZALRAZO/Environment/Floor [IUserFloor]")]
	public class Floor : MonoBehaviour, IUserFloor, IUserTeleportation, IGameObject
	{
		[Tooltip("If enable, allow the teleportation on this surface.")]
		public bool teleportationTarget = true;

		public bool walkable = true;

		#region IUserFloor implementation
		public bool isWalkable
		{
			get { return walkable; }
		}
		#endregion

		#region IUserTeleportation implementation
		/// <summary>
		/// Allowed when this floor takes teleports and the hit surface is less steep than
		/// maximumSlopeAngle (degrees).
		/// </summary>
		public bool AllowTeleportation(IUser user, ref RaycastHit hit, float maximumSlopeAngle)
		{
			bool allowed = false;
			if (teleportationTarget)
			{
				float slopeAngle = Vector3.Angle(hit.normal, Vector3.up);
				allowed = slopeAngle < maximumSlopeAngle;
			}
			return allowed;
		}

		public void ManageTeleportation(Teleport.State state, IUser user, Vector3 position)
		{
			// Nothing to do: the floor only accepts the teleport.
		}
		#endregion

		#region IGameObject implementation
		Transform IGameObject.transform
		{
			get { return transform; }
		}

		GameObject IGameObject.gameObject
		{
			get { return gameObject; }
		}

		bool IGameObject.enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}
		#endregion
	}
}
