using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A ITargetPointer can be destroyed by calling the 'Destroy' method.
    /// </summary>
    public interface ITargetPointer : ITargetInteractive
    {
        Collider pointerCollider { get; }

        /// <summary>
        /// Identifier is assignable by the owner of the pointer.
        /// </summary>
        int id { get; set; }

        /// <summary>
        /// Destroys this pointer.
        /// </summary>
        void Destroy();
    }
}
