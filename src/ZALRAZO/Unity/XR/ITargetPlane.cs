using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A target that can be placed on a plane
    /// </summary>
    public interface ITargetPlane : ITargetInteractive
    {
        /// <summary>
        /// Plane on which this target is placed; settable so it can be repositioned.
        /// </summary>
        Plane plane { get; set; }
    }
}
