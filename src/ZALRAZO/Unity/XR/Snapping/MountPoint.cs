/*
 * A mount point that accepts up to maxAllowedItems linked targets and sets the inherited active
 * flag to false once every slot is filled, then back to true when one is removed. Its world
 * position and rotation come either from an assigned Transform or from inherited local data placed
 * through attachedTransform. With useLine set, distances are measured to the line through two
 * points instead of to a single point.
 */
using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    [Serializable]
    public class MountPoint : MountPointBase
    {
        #region Constructors

        public MountPoint()
        {
        }
        
        #endregion

        #region Fields/Properties
        
        /// <summary>
        /// Sets the slot array's size the first time AddLinkedTarget or RemoveLinkedTarget finds
        /// linkedTarget null; both methods also use it as their loop bound.
        /// </summary>
        public int maxAllowedItems = 1;

        /// <summary>
        /// When true, position, rotation and the second line point all come from the assigned
        /// Transforms, and the local vectors are ignored.
        /// </summary>
        public bool useTransform;
        public Transform transform;

        private int _counter;

        public int optionalSurface;

        public string optionalID = string.Empty;

        /// <summary>
        /// Switches GetDistanceToMountPoint from the distance to a point to the distance to the
        /// line through the first and second mount point positions.
        /// </summary>
        public bool useLine;
        public Transform transformLine2;
        public Vector3 linePoint2;
        
        public ITargetMoveObject[] linkedTarget;

        /// <summary>
        /// Will only snap to link targets on the same hierarchy level as the Collection System containing this MountPoint.<para/>
        /// It can still link to a colliding Snapping Target on a different hierarchy level.
        /// </summary>
        public bool autoDetectDefaultTargets;
        #endregion

        #region Methods

        /// <summary>
        /// Without useTransform, the inherited forward and up vectors are normalized and used
        /// directly as world directions, with no transform applied.
        /// </summary>
        public Quaternion GetRotation() {
            if (!useTransform)
                return Quaternion.LookRotation(forward.normalized, up.normalized);
            return transform.rotation;
        }

        /// <summary>
        /// Same as the overload without a parameter, except that forward and up are first turned
        /// from tr's local space into world space; tr is ignored when useTransform is set.
        /// </summary>
        public Quaternion GetRotation(Transform tr) {
            if (!useTransform)
                return Quaternion.LookRotation(tr.TransformDirection(forward.normalized), tr.TransformDirection(up.normalized));
            return transform.rotation;
        }

        /// <summary>
        /// The target goes into the first empty slot, and a second scan then checks whether any
        /// slot is still null. For example, with maxAllowedItems 2, the first add fills slot 0 and
        /// leaves active unchanged, and the second fills slot 1 and sets active to false. When no
        /// slot is empty the target is dropped, and adding the same target twice fills two slots.
        /// </summary>
        public void AddLinkedTarget(ITargetMoveObject target) {
            if (linkedTarget == null)
                linkedTarget = new ITargetMoveObject[maxAllowedItems];
            for (int i = 0; i < maxAllowedItems; i++) {
                if (linkedTarget[i] == null) {
                    _counter += 1;
                    linkedTarget[i] = target;
                    bool full = true;
                    for (int j = 0; j < maxAllowedItems; j++) {
                        if (linkedTarget[j] == null) {
                            full = false;
                            break;
                        }
                    }
                    if (full)
                        active = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Clears only the first slot holding the same reference and reactivates the point. If the
        /// target isn't found, nothing changes. A null array is created empty, and the method
        /// returns.
        /// </summary>
        public void RemoveLinkedTarget(ITargetMoveObject target) {
            if (linkedTarget == null) {
                linkedTarget = new ITargetMoveObject[maxAllowedItems];
                return;
            }
            for (int i = 0; i < maxAllowedItems; i++) {
                if (linkedTarget[i] == target) {
                    _counter -= 1;
                    linkedTarget[i] = null;
                    active = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Counts the non-null slots over the whole array, so the result is 0 before any target has
        /// been added.
        /// </summary>
        public int currentAmountOfItems
        {
            get
            {
                int c = 0;
                if (linkedTarget == null)
                    return c;
                for (int i = 0; i < linkedTarget.Length; i++)
                {
                    if (linkedTarget[i] != null)
                        c++;
                }
                return c;
            }
        }

        /// <summary>
        /// With useTransform, returns the assigned Transform's position; otherwise localPosition is
        /// placed into world space through attachedTransform.
        /// </summary>
        public  override Vector3 GetMountPointWorldPosition() {
            if (useTransform)
                return transform.position;
            return attachedTransform.TransformPoint(localPosition);
        }
        
        /// <summary>
        /// Follows the same rule for the line's second point, using transformLine2 or linePoint2.
        /// </summary>
        public Vector3 GetMountPointWorldPosition2() {
            if (useTransform)
                return transformLine2.position;
            return attachedTransform.TransformPoint(linePoint2);
        }
        
        /// <summary>
        /// Returns the direction of the first line point to the second in 3 dimentions
        /// </summary>
        public Vector3 GetMountPointLineVector() {
            return (GetMountPointWorldPosition2() - GetMountPointWorldPosition()).normalized;
        }
        
        /// <summary>
        /// In line mode, the first point and the unit direction toward the second point go to
        /// Math3d.ProjectPointOnLine, and the distance is measured to the point it returns.
        /// </summary>
        public float GetDistanceToMountPoint(Vector3 boundsWorldPos) {
            if (!useLine)
                return Vector3.Distance(boundsWorldPos, GetMountPointWorldPosition());
            Vector3 point = Math3d.ProjectPointOnLine(GetMountPointWorldPosition(), GetMountPointLineVector(), boundsWorldPos);
            return Vector3.Distance(boundsWorldPos, point);
        }
        #endregion
    }
}
