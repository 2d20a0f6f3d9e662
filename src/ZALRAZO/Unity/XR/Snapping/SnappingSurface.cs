/*
 * Lets a GameObject act as a snapping surface that decides which snappable objects it accepts and
 * where on it they land. Acceptance is checked by matching the surface's permission integers
 * against the values supplied by the caller or by a target's SnappingSettings. For surfaces with
 * mount points, GetClosestMountPoint filters points by activity, permission, ID and free capacity,
 * then picks the nearest one within its radius. Start must run before any lookup: it binds each
 * mount point to this transform, allocates its linkedTarget slots, and then registers the
 * non-proxy children already placed under the surface as default occupants of their nearest mount
 * point.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Unity;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    [AddComponentMenu("ZALRAZO/Snapping/SnappingSurface")]
    public class SnappingSurface : MonoBehaviour, IGameObject
    {
        [Tooltip("Is the snapping surface is active")]
        public bool active = true;
        [Tooltip("Disable this surface when something is snapped on it")]
        public bool disableWhenUsed = false;

        /// <summary>
        /// Permission values accepted by this surface; Contains matches against them, and
        /// ParentToMountPoint passes each one to SnappingSettings.GetBoundsFromSurface.
        /// </summary>
        public int[] permissions;

        #region Mount Point
        [Tooltip("Is this surface using a mount point")]
        public bool useMountPoint = false;
        public bool snapOnlyOnMountPoint = false;

        [Tooltip("The position of the mount point")]
        public MountPoint[] mountPointPositions;
        #endregion

        #region Unique Direction
        [Tooltip("Is this surface allows snapping only according to a specific direction")]
        public bool useUniqueDirection = false;

        public bool autoUp = false;
        public bool autoForward = false;

        [Tooltip("The unique direction of the surface")]
        public Vector3 uniqueDirection;
        #endregion

        #region Editor - Inspector
        /// <summary>
        /// A fresh GUID string is generated every time an instance of this class is constructed.
        /// </summary>
        public string guid = Guid.NewGuid().ToString();

        public Vector3 autoUpVector = Vector3.up;
        public Vector3 autoForwardVector = Vector3.forward;
        #endregion

        /// <summary>
        /// Linear search for one value; returns false when no permissions are assigned, e.g.
        /// permissions {3, 7} with 7 gives true, with 5 gives false.
        /// </summary>
        public bool Contains(int permissionValue)
        {
            if (permissions == null)
            {
                return false;
            }

            for (int i = 0; i < permissions.Length; i++)
            {
                if (permissions[i] == permissionValue)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True as soon as any value is shared by both arrays; an empty array on either side gives
        /// false, e.g. {3, 7} against {1, 7} gives true.
        /// </summary>
        public bool Contains(int[] permissionValueArray)
        {
            if (permissions == null)
            {
                return false;
            }

            for (int i = 0; i < permissions.Length; i++)
            {
                for (int j = 0; j < permissionValueArray.Length; j++)
                {
                    if (permissions[i] == permissionValueArray[j])
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Find the closest mount point
        /// </summary>
        /// <param name="worldPos">Position of the target</param>
        /// <param name="selectedMountPoint">Selected MountPoint</param>
        /// <param name="selectedBounds">Selected bounds of the snappable target</param>
        /// <returns></returns>
        public bool GetClosestMountPoint(Vector3 worldPos, out MountPoint selectedMountPoint, SnappingBounds selectedBounds)
        {
            // Infinity means any first candidate that passes the filters and lies inside its
            // radius becomes the current best.
            float shortestDist = Mathf.Infinity;
            int closestPoint = -1;

            for (int i = 0; i < mountPointPositions.Length; i++)
            {
                if (!mountPointPositions[i].active)
                {
                    continue;
                }

                // A mount point restricted to a surface GUID only accepts bounds that list that
                // GUID among their permission hashes; the "none", "unknown" and "useID" GUIDs are
                // exempt, as are bounds without hashes.
                if (selectedBounds.permissionHashes != null
                    && mountPointPositions[i].optionalSurface != SnappingOptions.instance.permissionsManager.GetGuidFromName("none")
                    && mountPointPositions[i].optionalSurface != SnappingOptions.instance.permissionsManager.GetGuidFromName("unknown")
                    && mountPointPositions[i].optionalSurface != SnappingOptions.instance.permissionsManager.GetGuidFromName("useID")
                    )
                {
                    bool isFound = false;
                    for (int j = 0; j < selectedBounds.permissionHashes.Length; j++)
                    {
                        if (mountPointPositions[i].optionalSurface == selectedBounds.permissionHashes[j])
                        {
                            isFound = true;
                        }
                    }

                    if (!isFound) 
                        continue;
                }

                // Bounds that must land on a point of their own object need a point whose
                // non-empty optionalID equals their snappingSettingsID.
                if (selectedBounds.mountPointOnSameObject)
                {
                    if (mountPointPositions[i].optionalID == String.Empty || selectedBounds.snappingSettingsID != mountPointPositions[i].optionalID)
                    {
                        continue;
                    }
                }

                // Bounds without an ID can never use a point that has one, so ID-tagged points
                // stay reserved.
                if (string.IsNullOrEmpty(selectedBounds.snappingSettingsID) && !string.IsNullOrEmpty(mountPointPositions[i].optionalID))
                {
                    continue;
                }

                // Skips points with maxAllowedItems of zero or less, and points whose slots are
                // all taken.
                if (mountPointPositions[i].maxAllowedItems <= 0 || mountPointPositions[i].currentAmountOfItems + 1 > mountPointPositions[i].maxAllowedItems)
                {
                    continue;
                }

                float distance = mountPointPositions[i].GetDistanceToMountPoint(worldPos);

                // Strict comparison keeps the earlier index on equal distances, and a point beyond
                // its own radius is never chosen even if it is the nearest.
                if (distance < shortestDist)
                {
                    if (distance <= mountPointPositions[i].radius)
                    {
                        closestPoint = i;
                        shortestDist = distance;
                    }
                }
            }

            if (closestPoint == -1)
            {
                selectedMountPoint = null;
                return false;
            }

            // MountPoint is a reference type, so the tempWorldPos written below changes the array
            // element itself.
            selectedMountPoint = mountPointPositions[closestPoint];

            // Line mount points snap to the foot of the perpendicular from worldPos onto the line;
            // other points snap to their fixed world position.
            if (mountPointPositions[closestPoint].useLine)
            {
                selectedMountPoint.tempWorldPos = Math3d.ProjectPointOnLine(selectedMountPoint.GetMountPointWorldPosition(), selectedMountPoint.GetMountPointLineVector(), worldPos);
            }
            else
            {
                selectedMountPoint.tempWorldPos = selectedMountPoint.GetMountPointWorldPosition();
            }

            return true;
        }

        /// <summary>
        /// Local uniqueDirection expressed as a world-space unit vector; a zero uniqueDirection
        /// stays zero after normalizing.
        /// </summary>
        public Vector3 uniqueWorldDirection
        {
            get
            {
                return transform.TransformDirection(uniqueDirection.normalized).normalized;
            }
        }

        private void Start()
        {
            if (mountPointPositions != null)
            {
                for (int i = 0; i < mountPointPositions.Length; i++)
                {
                    mountPointPositions[i].attachedTransform = this.transform;
                    // linkedTarget gets one slot per allowed item; GetTargetOnMountPoint indexes
                    // it up to maxAllowedItems and relies on this size.
                    mountPointPositions[i].linkedTarget = new ITargetMoveObject[mountPointPositions[i].maxAllowedItems];
                }
            }

            //Add default mount point

            ITargetMoveObject[] objChild = new ITargetMoveObject[transform.childCount];
            for (int i = 0; i < transform.childCount; i++)
            {
                objChild[i] = transform.GetChild(i).GetComponent<ITargetMoveObject>();
            }

            if (objChild != null || objChild.Length > 0)
            {
                for (int i = 0; i < objChild.Length; i++)
                {
                    if (objChild[i] == null || objChild[i].isProxy)
                    {
                        continue;
                    }

                    // Only non-proxy children reach this point, so each default child is attached
                    // through its own SnappingSettings.
                    ParentToMountPoint(objChild[i]);
                }
            }
        }

        private void ParentToMountPoint(ITargetMoveObject target)
        {
            SnappingSettings snappingSettings;

            // A proxy's SnappingSettings live on the object it moves, not on the proxy's
            // transform.
            if (!target.isProxy)
            {
                snappingSettings = target.transform.GetComponent<SnappingSettings>();
            }
            else
            {
                snappingSettings = (target as SnappingProxy).movingObject.GetComponent<SnappingSettings>();
            }
            snappingSettings.Init();

            List<SnappingBounds> snappingBounds = new List<SnappingBounds>();

            //Get all bounds from current object that is able to snap on this surface
            for (int k = 0; k < permissions.Length; k++)
            {
                snappingBounds.AddRange(snappingSettings.GetBoundsFromSurface(permissions[k]));
            }

            if (snappingBounds.Count == 0)
            {
                return;
            }

            //Only select the bounds that are able to use mount point
            for (int i = snappingBounds.Count - 1; i >= 0; i--)
            {
                if (!snappingBounds[i].useMountPoint)
                {
                    snappingBounds.RemoveAt(i);
                }
            }

            float currentClosestDistance = Mathf.Infinity;
            float currentDistance = 0;
            MountPoint selectedMountPoint = null;

            //Find the closest mount point from the bounds
            for (int i = 0; i < snappingBounds.Count; i++)
            {
                for (int j = 0; j < mountPointPositions.Length; j++)
                {
                    if (!mountPointPositions[j].active)
                    {
                        continue;
                    }

                    if (!mountPointPositions[j].autoDetectDefaultTargets)
                    {
                        continue;
                    }

                    // Unlike GetClosestMountPoint, this also rejects points flagged as not
                    // auto-detecting default targets, and only "none" and "unknown" exempt a point
                    // from the surface filter.
                    if (mountPointPositions[j].currentAmountOfItems >= mountPointPositions[j].maxAllowedItems)
                    {
                        continue;
                    }

                    if(snappingBounds[i].mountPointOnSameObject)
                    {
                        if(mountPointPositions[j].optionalID != snappingSettings.id)
                        {
                            continue;
                        }
                    }
                    
                    if (mountPointPositions[j].optionalSurface != SnappingOptions.instance.permissionsManager.GetGuidFromName("none") &&
                        mountPointPositions[j].optionalSurface != SnappingOptions.instance.permissionsManager.GetGuidFromName("unknown") &&
                        !snappingBounds[i].Contains(mountPointPositions[j].optionalSurface))
                    {
                        //If the mount point only accepts a certain type of allowed bounds then continue
                        continue;
                    }

                    currentDistance = mountPointPositions[j].GetDistanceToMountPoint(snappingBounds[i].center);
                    if (currentDistance > mountPointPositions[j].radius)
                    {
                        continue;
                    }

                    if (currentDistance < currentClosestDistance)
                    {
                        currentClosestDistance = currentDistance;
                        selectedMountPoint = mountPointPositions[j];
                    }
                }
            }

            // With no matching point in range the target stays unregistered.
            if (selectedMountPoint != null)
            {
                selectedMountPoint.AddLinkedTarget(target);
            }
        }

        /// <summary>
        /// Toggles only the first Collider found on each direct child, not deeper descendants.
        /// </summary>
        public void SetChildActive(bool value)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                Collider col = transform.GetChild(i).GetComponent<Collider>();
                if (col != null)
                {
                    col.enabled = value;
                }
            }
        }

        /// <summary>
        /// Turns off this object's Collider along with the component.
        /// </summary>
        public void SetActive(bool value)
        {
            GetComponent<Collider>().enabled = value;
            enabled = value;
        }

        /// <summary>
        /// Searches every slot for the same target instance and returns the mount point holding it,
        /// or null when mount points are off or the target is not linked.
        /// </summary>
        public MountPoint GetTargetOnMountPoint(ITargetMoveObject target)
        {
            if(!useMountPoint)
            {
                return null;
            }

            for(int i =0; i < mountPointPositions.Length; i++)
            {
                for(int j = 0; j < mountPointPositions[i].maxAllowedItems; j++)
                {
                    if(mountPointPositions[i].linkedTarget[j] == target)
                    {
                        return mountPointPositions[i];
                    }
                }
            }

            return null;
        }

        #region IGameObject interface.
        /// <summary>
        /// Explicit interface members forward to the component's own transform, gameObject and
        /// enabled flag.
        /// </summary>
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
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }
        #endregion
    }
}
