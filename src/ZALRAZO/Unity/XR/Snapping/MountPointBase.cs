using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    /// <summary>
    /// A snap point of a SnappingSurface, given in the local space of attachedTransform (the
    /// surface binds it in Start). forward and up give its rotation when forceRotation is set;
    /// a bounds snaps onto it when the hit lies within radius. tempWorldPos is the snap position
    /// that the last GetClosestMountPoint found.
    /// </summary>
    [Serializable]
    public class MountPointBase
    {
        public bool active = true;

        public Vector3 localPosition;
        public Vector3 forward = Vector3.forward;
        public Vector3 up = Vector3.up;

        [Tooltip("Distance within which an object snaps onto this point")]
        public float radius = 0.1f;

        [Tooltip("The object takes the rotation of the mount point instead of following the surface normal")]
        public bool forceRotation;

        [NonSerialized]
        public Transform attachedTransform;

        [NonSerialized]
        public Vector3 tempWorldPos;

        public virtual Vector3 GetMountPointWorldPosition()
        {
            return attachedTransform.TransformPoint(localPosition);
        }
    }
}
