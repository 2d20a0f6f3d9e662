using UnityEngine;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR {

    /// <summary>
    /// Provides invisible floor based on custom slope angle.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Environment/Floor (custom slope) [IUserFloor]")]
    public class FloorCustomSlope : MonoBehaviour, IUserFloor, IUserTeleportation, IGameObject {

        /// <summary>
        /// This field is what sets the limit. The maximumSlopeAngle argument of AllowTeleportation
        /// has no effect on the result.
        /// </summary>
        [Range(0f, 90f)] public float maximumSlopeAngle = 45f;
        [Tooltip("If enable, allow the teleportation on this surface.")]
        public bool teleportationTarget = true;

        #region IUserFloor implementation
        public bool isWalkable {
            get { return true; }
        }
        #endregion

        #region IUserTeleportation implementation
        public bool AllowTeleportation(IUser user, ref RaycastHit hit, float maximumSlopeAngle) {
            bool enabled = false;
            // Enable only if asked by the floor and the angle is valid.
            if (teleportationTarget) {
                float slopeAngle = Vector3.Angle(hit.normal, Vector3.up);
                // The check is a strict less-than, so with a limit of 45 a 45 degree surface is
                // refused and 44.9 degrees is allowed.
                enabled = slopeAngle < this.maximumSlopeAngle;
            }
            return enabled;
        }

        /// <summary>
        /// Teleportation is allowed by AllowTeleportation alone; this callback has nothing to do.
        /// </summary>
        public void ManageTeleportation(Teleport.State state, IUser user, Vector3 position) {
            // This script just enable an ignition for the teleport parabola,
            // it doesn't perform specific actions when the teleportation is performed.
        }
        #endregion

        #region IGameObject implementation
        Transform IGameObject.transform {
            get { return transform; }
        }

        GameObject IGameObject.gameObject {
            get { return gameObject; }
        }

        bool IGameObject.enabled {
            get { return enabled; }
            set { enabled = value; }
        }
        #endregion
    }
}
