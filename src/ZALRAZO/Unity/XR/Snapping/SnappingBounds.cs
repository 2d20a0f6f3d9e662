/*
 * Describes one snapping area on an object: a local Bounds box, a facing direction, permission
 * hashes and sub-snapping options. SetPoints collects the vertices inside the box and averages
 * them into the center. DrawGizmos calls SetPoints again whenever the transform pose or the box
 * has changed. Either of these must have set transform before any world-space property is read.
 * The static helpers pick, from several areas, the one nearest a hit point, by center or by stored
 * points, and collect the others as sub-bounds.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    [System.Serializable]
    public class SnappingBounds
    {
        public bool show = true;
        public bool active;
        public string name;

        [Tooltip("The maximum distance for the snapping")]
        [Range(0.01f, 10f)]
        public float maxSubDistance = 1f;

        [Tooltip("Allows this bounds to be used for the sub snapping")]
        public bool allowSubSnapping;

        [Tooltip("The advanced sub snapping uses all the vertices inside the bounds to do the sub snapping. Default is the center")]
        public bool advancedSubSnapping;

        [Tooltip("Rotates the target in order to align the subbounds")]
        public bool allowSubAlign;

        [Tooltip("Displays the snapping area [Editor only]")]
        public bool showSubSnapArea;

        [Tooltip("Uses a mount point in order to align perfectly the target")]
        public bool useMountPoint = false;
        
        [Tooltip("The mount point positions")]
        public Vector3 mountPointPosition;
        
        /// <summary>
        /// Like worldDirection and center, this needs transform to be assigned first.
        /// </summary>
        public Vector3 mountPointWorldPosition => this.transform.TransformPoint(mountPointPosition);

        [Tooltip("Does the mount point will work only on the same objet?")]
        public bool mountPointOnSameObject = false;

        public string snappingSettingsID = string.Empty;

        /// <summary>
        /// Permission values are compared with these by plain equality, and null means that no
        /// permission matches.
        /// </summary>
        public int[] permissionHashes;
        public bool Contains(int permissionValue)
        {
            if (permissionHashes == null)
                return false;

            for (int i = 0; i < permissionHashes.Length; i++)
            {
                if (permissionHashes[i] == permissionValue)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when any value in the given array equals any stored hash; stored {3, 7} and given
        /// {9, 7} gives true. An empty given array gives false.
        /// </summary>
        public bool Contains(int[] permissionValueArray)
        {
            if (permissionHashes == null)
                return false;

            for (int i = 0; i < permissionHashes.Length; i++)
            {
                for (int j = 0; j < permissionValueArray.Length; j++)
                {
                    if (permissionHashes[i] == permissionValueArray[j])
                        return true;
                }
            }

            return false;
        }

        [Tooltip("Bounds component used to setup the area")]
        public Bounds bounds;

        [Tooltip("The direction of the current bounds. Raycast is fired with the -direction direction")]
        public Vector3 direction;

        public Vector3 worldDirection => this.transform.TransformDirection(direction);

        /// <summary>
        /// Setting this overrides the average computed by SetPoints until SetPoints runs again, for
        /// example from DrawGizmos.
        /// </summary>
        public Vector3 localCenter
        {
            get { return _localPointsCenter; }
            set
            {
                _localPointsCenter = value;
            }
        }

        /// <summary>
        /// World position of the local center; before any SetPoints call it is the zero vector, so
        /// it resolves to the transform's origin.
        /// </summary>
        public Vector3 center => this.transform.TransformPoint(_localPointsCenter);

        [Tooltip("Color of the bounds [only in editor]")]
        public Color color = Color.white;

        [HideInInspector]
        public Transform transform;

        [HideInInspector]
        public Vector3[] localPoints;

        private Vector3 _localPointsCenter;

        /// <summary>
        /// Pose and box values from the last rebuild of the points, which DrawGizmos compares
        /// against to skip rebuilding when nothing has changed.
        /// </summary>
        private Vector3 _lastTransformPosition;
        private Vector3 _lastBoundsSize;
        private Vector3 _lastBoundsCenter;
        private Quaternion _lastTransformRotation;

        public void DrawGizmos(Transform transform)
        {
            if (this.active)
            {
                // The transform passed in only fills a missing reference; once one is set, the
                // stored one is kept.
                if (this.transform == null)
                {
                    this.transform = transform;
                }

                Gizmos.color = this.color;

                var oldMat = Gizmos.matrix;
                // Puts the gizmo origin at the box center in world space, rotated and scaled like
                // the transform, so the wire cube drawn at zero with bounds.size lines up with the
                // local box.
                var matrix = Matrix4x4.TRS(transform.TransformPoint(bounds.center), transform.rotation, transform.localScale);
                Gizmos.matrix = matrix;
                Gizmos.DrawWireCube(Vector3.zero, bounds.size);
                // Restoring the matrix keeps the sphere that follows, and any later gizmos, in
                // world space.
                Gizmos.matrix = oldMat;

                if (showSubSnapArea && allowSubSnapping)
                {
                    Gizmos.DrawWireSphere(this.center, maxSubDistance);
                }

#region Set local points: snapping bounds points vertices = renderer and collider vertices

                // Rebuilds the points when the position, rotation, box size or box center has
                // changed, or when no points are stored yet.
                if (transform.position != _lastTransformPosition ||
                    transform.rotation != _lastTransformRotation ||
                    bounds.size != _lastBoundsSize ||
                    bounds.center != _lastBoundsCenter ||
                    localPoints.Length == 0)
                {
                    _lastBoundsCenter = bounds.center;
                    _lastBoundsSize = bounds.size;
                    _lastTransformPosition = transform.position;
                    _lastTransformRotation = transform.rotation;

                    var vertices = MeshTools.GetAllVertex(transform);

                    for (int i = 0; i < vertices.Count; i++)
                    {
                        // The vertices are converted into the transform's local space because the
                        // box and localPoints are both local.
                        vertices[i] = transform.InverseTransformPoint(vertices[i]);
                    }

                    SetPoints(transform, vertices);
                }
#endregion
            }
        }

        /// <summary>
        /// Keeps only the vertices inside the box and averages them into the local center. With a
        /// box at zero of size 6, the vertices (0,0,0), (2,0,0) and (10,0,0) give two points and a
        /// center of (1,0,0).
        /// </summary>
        public void SetPoints(Transform transform, List<Vector3> vertices)
        {
            this.transform = transform;

            var _targetPoints = new List<Vector3>(); //Totality of the center target vertexes that are in the bounds of the snapping container

            _localPointsCenter = Vector3.zero;

            for (int i = 0; i < vertices.Count; i++)
            {
                if (bounds.Contains(vertices[i]))
                {
                    _localPointsCenter += vertices[i];
                    _targetPoints.Add(vertices[i]);
                }
            }

            // With no vertex inside, the center of the bounds is used instead.
            if (_targetPoints.Count > 0)
                _localPointsCenter /= _targetPoints.Count;
            else
                _localPointsCenter = bounds.center;

            localPoints = _targetPoints.ToArray();

            // TransformDirection only rotates, so normalizing here keeps worldDirection at unit
            // length as well.
            direction = direction.normalized;
        }

        /// <summary>
        /// Picks the bounds whose center is nearest hitPoint. The strict less-than keeps the
        /// earlier bounds on a tie, and an empty list returns null. When subBounds is given, every
        /// other bounds is appended to it without clearing it first.
        /// </summary>
        public static SnappingBounds GetClosestBoundsByCenter(Vector3 hitPoint, List<SnappingBounds> bounds, List<SnappingBounds> subBounds = null)
        {
            SnappingBounds closest = null;
            var nextDistance = float.PositiveInfinity;

            var distance = float.PositiveInfinity;

            for (int j = 0; j < bounds.Count; j++)
            {
                distance = Vector3.Distance(hitPoint, bounds[j].center);

                if (distance < nextDistance)
                {
                    nextDistance = distance;
                    closest = bounds[j];
                }
            }

            if (subBounds != null)
            {
                for (int j = 0; j < bounds.Count; j++)
                {
                    if (bounds[j] != closest)
                        subBounds.Add(bounds[j]);
                }
            }

            return closest;
        }
        public static SnappingBounds GetClosestBoundsByPoints(Vector3 hitPoint, List<SnappingBounds> bounds)
        {
            SnappingBounds closest = null;
            var nextDistance = float.PositiveInfinity;

            var distance = float.PositiveInfinity;

            for (int j = 0; j < bounds.Count; j++)
            {
                // Distance is measured to each stored point in world space, so a bounds with no
                // local points can never be chosen.
                for (int i = 0; i < bounds[j].localPoints.Length; i++)
                {
                    distance = Vector3.Distance(hitPoint, bounds[j].transform.TransformPoint(bounds[j].localPoints[i]));

                    if (distance < nextDistance)
                    {
                        nextDistance = distance;
                        closest = bounds[j];
                    }
                }
            }

            return closest;
        }

        /// <summary>
        /// Appends every bounds except selectedBounds; subBounds is not cleared, so repeated calls
        /// keep adding to it.
        /// </summary>
        public static void GetSubBounds(SnappingBounds selectedBounds, List<SnappingBounds> bounds, List<SnappingBounds> subBounds)
        {
            for (int j = 0; j < bounds.Count; j++)
            {
                if (bounds[j] != selectedBounds)
                    subBounds.Add(bounds[j]);
            }
        }
    }
}
