using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

namespace ZALRAZO.Unity.XR.Ordering
{
    /// <summary>
    /// Implementation of cubical storage based on 3D shapes.
    /// </summary>
    public abstract class Shape3D : MonoBehaviour, I3DShape
    {
        /// <summary>
        /// Offset of check sphere position from spawn points
        /// </summary>
        private const float CHECK_SPHERE_DIRECTION_OFFSET = 0.013f;
        /// <summary>
        /// Radius of the collision check sphere
        /// </summary>
        private const float CHECK_SPHERE_RADIUS = 0.0045f;
        /// <summary>
        /// Enables usage of static calculation to setup priorities.
        /// </summary>
        public bool usePriorities = false;
        /// <summary>
        /// Priority of left side of the box.
        /// </summary>
        public int leftPriority;

        /// <summary>
        /// Priority of right side of the box.
        /// </summary>
        public int rightPriority;

        /// <summary>
        /// Priority of up side of the box.
        /// </summary>
        public int upPriority;

        /// <summary>
        /// Priority of down side of the box.
        /// </summary>
        public int downPriority;

        /// <summary>
        /// Priority of back side of the box.
        /// </summary>
        public int backPriority;

        /// <summary>
        /// Priority of front side of the box.
        /// </summary>
        public int frontPriority;

        /// <summary>
        /// Last known world spawn point of the box.
        /// </summary>
        private Vector3 _origin;

        /// <summary>
        /// A list of objects put into the box.
        /// </summary>
        public List<StorageCell> cells;

        /// <summary>
        /// Sorted dictionary of sides priorities
        /// </summary>
        private SortedDictionary<int, Face[]> _sidesPriorities;

        /// <summary>
        /// Usable only if activated "usePriorities" -> contains faces of the box to exlude from priority calculation.
        /// </summary>
        private Face[] _exclusions;

        /// <summary>
        /// Use this if you want to see the spawn points.
        /// </summary>
        public bool drawPoints = false;

        /// <summary>
        /// Use this if you want to see the wired box. This will use builtin unity gizmos.
        /// If rendering mode of scene is deferred, this will not be rendered in scene view.
        /// </summary>
        public bool drawWired;

        /// <summary>
        /// Use this if you want to see the wired box. This will use GL methods. You need to
        /// assign a material to this class to enable rendering.
        /// </summary>
        public bool drawWiredGL = false;

        /// <summary>
        /// Use this if you want to see the cells contained in box.
        /// </summary>
        public bool drawCells = false;

        /// <summary>
        /// Use this if you want to see the saved planes.
        /// </summary>
        public bool drawPlanes = false;

        /// <summary>
        /// Spawn point for new objects.
        /// </summary>
        internal Transform spawnObject;

        /// <summary>
        /// Use this property to define 3 points for the cutting plane. The order is important (left most, right most, top).
        /// </summary>
        public GameObject[] cuttingPlanePoints;

        /// <summary>
        /// Size of the stored box.
        /// </summary>
        public Vector3 size;

        /// <summary>
        /// Center position of the stored box.
        /// </summary>
        public Vector3 center;

        /// <summary>
        /// Position of the origin of the new object.
        /// </summary>
        public Vector3 spawnOrigin = Vector3.zero;

        /// <summary>
        /// Material of visual lines.
        /// </summary>
        [SerializeField] private Material _lineMat;
        public Material lineMat { get => _lineMat; set => _lineMat = value; }
        public Vector3[] vertices { get; set; }
        public Plane[] planes { get; set; }
        public bool useCuttingPlane { get; set; }

        /// <summary>
        /// Collider of the box.
        /// </summary>
        private Collider _collider;

        public virtual void Awake()
        {
            cells = new List<StorageCell>();
            _exclusions = new Face[0];
            SetupPriorities();
            spawnObject = new GameObject("spawn").transform;
            spawnObject.SetParent(transform);
            spawnObject.localPosition = spawnOrigin;
            spawnObject.localRotation = Quaternion.identity;
            _collider = GetComponent<Collider>();
        }

        public virtual void Update()
        {
            // Cell geometry is rebuilt only when the world spawn point has moved since the last
            // pass, so a static box costs nothing per frame; AddElement resets the stored origin
            // to keep a fresh placement from triggering a rebuild.
            if (_origin != worldSpawnPoint)
            {
                // Iterates backwards so RemoveAt does not shift the indices still to be visited.
                for (int i = cells.Count - 1; i > -1; i--)
                {
                    // Null cells and destroyed targets are dropped here, before their geometry is
                    // touched.
                    if (cells[i] == null || cells[i].target.IsDestroyed())
                    {
                        cells.RemoveAt(i);
                    }
                    else
                    {
                        cells[i].points = Cube.GetCornersPoints(transform, cells[i].target.size, cells[i].target.shapeAnchor.position, true);
                        cells[i].position = cells[i].target.transform.position;

                        // Face and sub-point dictionaries are replaced rather than cleared,
                        // because AddFaces uses Dictionary.Add and would throw on keys left from
                        // the previous pass.
                        cells[i].faces = new Dictionary<Face, Vector3[]>();
                        cells[i].subPoints = new Dictionary<Face, Vector3[]>();
                        cells[i].AddFaces(_exclusions);
                    }
                }
                _origin = worldSpawnPoint;
            }
        }

        public virtual void ForceShapeUpdate() { }

        /// <summary>
        /// Groups the faces of the box by their priorities.
        /// </summary>
        public void SetupPriorities()
        {
            // With priorities off, every face is in one group, so the lowest and nearest point
            // over all faces wins.
            if (usePriorities == false)
            { _sidesPriorities = new SortedDictionary<int, Face[]> { { 0, new Face[] { Face.LEFT, Face.RIGHT, Face.UP, Face.DOWN, Face.FRONT, Face.BACK } } }; return; }

            // Only the distinct priority values are collected; a face whose priority equals one
            // already seen joins that group below instead of adding a new key.
            _sidesPriorities = new SortedDictionary<int, Face[]>();
            List<int> prioritiesSequence = new List<int>();
            List<Face> faceExclusions = new List<Face>();
            // The left face is always taken and can never be excluded, even at -1.
            prioritiesSequence.Add(leftPriority);
            if (prioritiesSequence.Contains(rightPriority) == false)
            {
                // A priority of -1 excludes the face from placement, but only when no earlier face
                // already holds -1; in that case it joins the shared group.
                if (rightPriority == -1)
                    faceExclusions.Add(Face.RIGHT);
                else
                    prioritiesSequence.Add(rightPriority);
            }

            if (prioritiesSequence.Contains(downPriority) == false)
            {
                if (downPriority == -1)
                    faceExclusions.Add(Face.DOWN);
                else
                    prioritiesSequence.Add(downPriority);
            }

            if (prioritiesSequence.Contains(frontPriority) == false)
            {
                if (frontPriority == -1)
                    faceExclusions.Add(Face.FRONT);
                else
                    prioritiesSequence.Add(frontPriority);
            }

            if (prioritiesSequence.Contains(backPriority) == false)
            {
                if (backPriority == -1)
                    faceExclusions.Add(Face.BACK);
                else
                    prioritiesSequence.Add(backPriority);
            }

            if (prioritiesSequence.Contains(upPriority) == false)
            {
                if (upPriority == -1)
                    faceExclusions.Add(Face.UP);
                else
                    prioritiesSequence.Add(upPriority);
            }

            _exclusions = faceExclusions.ToArray();
            // Priorities are shifted so the smallest becomes zero; for example left 2, right 3, up
            // 5 become keys 0, 1, 3 with the same order.
            var minPriority = prioritiesSequence.Min();
            if (minPriority != 0)
            {
                for (int i = 0; i < prioritiesSequence.Count; i++)
                {
                    prioritiesSequence[i] -= minPriority;
                }
            }

            // The container is cleared and copied for each key, so every group gets its own array.
            List<Face> faceContainer = new List<Face>();
            for (int i = 0; i < prioritiesSequence.Count; i++)
            {
                faceContainer.Clear();
                if (leftPriority - minPriority == prioritiesSequence[i])
                    faceContainer.Add(Face.LEFT);

                if (rightPriority - minPriority == prioritiesSequence[i])
                    faceContainer.Add(Face.RIGHT);

                if (upPriority - minPriority == prioritiesSequence[i])
                    faceContainer.Add(Face.UP);

                if (downPriority - minPriority == prioritiesSequence[i])
                    faceContainer.Add(Face.DOWN);

                if (frontPriority - minPriority == prioritiesSequence[i])
                    faceContainer.Add(Face.FRONT);

                if (backPriority - minPriority == prioritiesSequence[i])
                    faceContainer.Add(Face.BACK);

                // The SortedDictionary returns groups by ascending key, so the lowest number is
                // tried first.
                _sidesPriorities.Add(prioritiesSequence[i], faceContainer.ToArray());
            }
        }

        /// <summary>
        /// Returns true if transform is contained by the box.
        /// </summary>
        /// <param name="transform">Target transform</param>
        /// <returns></returns>
        public bool Contains(Transform transform)
        {
            if (cells == null)
                return false;

            if (cells.Count == 0)
                return false;

            for (int i = 0; i < cells.Count; i++)
            {
                // A stored item matches either by its anchor or by its own transform.
                if (cells[i].target.shapeAnchor == transform || cells[i].target.transform == transform)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if target can be placed in the box. Assigns point to out vector3.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool CanPlaceThisTarget(ITargetOrderedObject target, out Vector3 position)
        {
            // The box's own collider is switched off during the probe so the sphere and ray checks
            // do not hit the container itself; its earlier state is restored afterwards.
            ForceShapeUpdate();
            bool wasColliderEnabled = _collider.enabled;
            SetColliderState(false);

            position = worldSpawnPoint;
            // An empty box always accepts the target at the world spawn point.
            bool val = cells.Count == 0;

            if (!val)
            {
                Vector3 spawnPoint;
                Face selectedFace;
                // Groups are tried in priority order, and the first group that yields any cell
                // wins, even when a later group has a lower point.
                foreach (KeyValuePair<int, Face[]> priorityFace in _sidesPriorities)
                {
                    if (ProcessTargetAndFindACell(target, priorityFace, out selectedFace, out spawnPoint) != -1)
                    {
                        position = spawnPoint;
                        val = true;
                        break;
                    }
                }
            }

            SetColliderState(wasColliderEnabled);
            return val;
        }

        /// <summary>
        /// Tries to put target in an existing cell, else will create a new one. Returns the result.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public bool AddElement(ITargetOrderedObject target, bool sort = true)
        {
            SetColliderState(false);
            // Storing the origin now stops the next Update from rebuilding all cells just because
            // of this addition.
            _origin = worldSpawnPoint;

            // The first item goes straight to the spawn point without any collision or bounds
            // checks.
            if (cells.Count == 0)
            {
                var initialTransform = new TransformData();
                initialTransform.CopyFrom(target.transform);

                var data = new StorageCell();
                // The face passed here is unused by SpawnElement, so any value fits.
                SpawnElement(target, worldSpawnPoint, Face.RIGHT, out data);
                cells.Add(data);

                // The collider is re-enabled on every path, whatever state it had before the call.
                SetColliderState(true);
                return true;
            }

            Vector3 spawnPoint;
            Face selectedFace;
            foreach (KeyValuePair<int, Face[]> priorityFace in _sidesPriorities)
            {
                int cellIndex = ProcessTargetAndFindACell(target, priorityFace, out selectedFace, out spawnPoint);

                if (cellIndex != -1)
                {
                    StorageCell cell;
                    SpawnElement(target, spawnPoint, selectedFace, out cell);
                    cells.Add(cell);
                    if (sort)
                        SortContent();

                    SetColliderState(true);
                    return true;
                }
            }

            if (sort)
                SortContent();

            SetColliderState(true);
            return false;
        }

        /// <summary>
        /// Returns the index of the cell that the chosen point lies against, or -1 when no face in
        /// this group gives a valid point; selectedSpawnPoint then stays at positive infinity.
        /// </summary>
        private int ProcessTargetAndFindACell(ITargetOrderedObject target, KeyValuePair<int, Face[]> priorityFace, out Face selectedFace, out Vector3 selectedSpawnPoint)
        {
            Vector3 possibleSpawnPoint = Vector3.zero;
            selectedSpawnPoint = Vector3.one * float.PositiveInfinity;
            int cellIndex = -1;
            Vector3 worldSpawnPoint = Vector3.zero;
            selectedFace = Face.NONE;

            //Faces should be checked with priority - loop goes after priority dictionary.
            for (int j = 0; j < cells.Count; j++)
            {
                for (int i = 0; i < priorityFace.Value.Length; i++)
                {
                    possibleSpawnPoint = Vector3.zero;

                    if (GetSpawningPoint(priorityFace.Value[i], j, out possibleSpawnPoint, target))
                    {
                        Vector3 selected = spawnObject.InverseTransformPoint(possibleSpawnPoint);
                        // Candidates are compared in spawnObject local space; the lowest local y
                        // wins, and the first valid one is always accepted.
                        if (selected.y < spawnObject.InverseTransformPoint(selectedSpawnPoint).y || cellIndex == -1)
                        {
                            selectedSpawnPoint = possibleSpawnPoint;
                            cellIndex = j;
                            selectedFace = priorityFace.Value[i];
                            worldSpawnPoint = possibleSpawnPoint;
                        }
                        else if (selected.y == spawnObject.InverseTransformPoint(selectedSpawnPoint).y || cellIndex == -1)
                        {
                            // On equal height, the candidate closest to the spawn object wins, and
                            // a later one wins a tie.
                            if (Vector3.Distance(spawnObject.position, possibleSpawnPoint) <= Vector3.Distance(spawnObject.position, selectedSpawnPoint))
                            {
                                selectedSpawnPoint = possibleSpawnPoint;
                                cellIndex = j;
                                selectedFace = priorityFace.Value[i];
                                worldSpawnPoint = possibleSpawnPoint;
                            }
                        }
                    }
                }
            }


            // The second pass keeps the best point from the corner pass and lets sub-points on
            // face edges and centres replace it by the same height and distance rules.
            for (int j = 0; j < cells.Count; j++)
            {
                for (int i = 0; i < priorityFace.Value.Length; i++)
                {
                    if (GetSubSpawningPoint(priorityFace.Value[i], j, out possibleSpawnPoint, target))
                    {
                        Vector3 selected = spawnObject.InverseTransformPoint(possibleSpawnPoint);
                        if (selected.y < spawnObject.InverseTransformPoint(selectedSpawnPoint).y || cellIndex == -1)
                        {
                            selectedSpawnPoint = possibleSpawnPoint;
                            cellIndex = j;
                            selectedFace = priorityFace.Value[i];
                        }
                        else if (selected.y == spawnObject.InverseTransformPoint(selectedSpawnPoint).y || cellIndex == -1)
                        {
                            if (Vector3.Distance(spawnObject.position, possibleSpawnPoint) <= Vector3.Distance(spawnObject.position, selectedSpawnPoint))
                            {
                                selectedSpawnPoint = possibleSpawnPoint;
                                cellIndex = j;
                                selectedFace = priorityFace.Value[i];
                                worldSpawnPoint = possibleSpawnPoint;
                            }
                        }
                    }
                }
            }

            return cellIndex;
        }

        /// <summary>
        /// Sets new state for box collider.
        /// </summary>
        /// <param name="value"></param>
        public void SetColliderState(bool value)
        {
            _collider.enabled = value;
        }

        /// <summary>
        /// Sets new state for stored colliders. Usable for dynamic shape modifications.
        /// </summary>
        /// <param name="value"></param>
        public void SetStoredColliders(bool value)
        {
            for (int i = 0; i < cells.Count; i++)
            {
                Collider[] colliders = cells[i].target.transform.GetComponentsInChildren<Collider>();
                foreach (var linkedCollider in colliders)
                {
                    linkedCollider.enabled = value;
                }
            }
        }

        private bool GetSpawningPoint(Face face, int cellID, out Vector3 spawnPoint, ITargetOrderedObject target)
        {
            spawnPoint = Vector3.zero;
            bool result = true;

            switch (face)
            {
                case Face.BACK:
                    // Back, right and up reuse a corner of the stored cell directly; down, front
                    // and left shift corner 0 back by the target's size so the new box ends
                    // against that face.
                    spawnPoint = cells[cellID].points[7];
                    break;
                case Face.DOWN:
                    spawnPoint = cells[cellID].points[0] - (transform.up * target.size.y);
                    break;
                case Face.FRONT:
                    spawnPoint = cells[cellID].points[0] - (transform.forward * target.size.z);
                    break;
                case Face.LEFT:
                    spawnPoint = cells[cellID].points[0] - (transform.right * target.size.x);
                    break;
                case Face.RIGHT:
                    spawnPoint = cells[cellID].points[1];
                    break;
                case Face.UP:
                    spawnPoint = cells[cellID].points[3];
                    break;
            }


            //Validating to avoid collisions with edges
            Vector3 sumDirection = transform.right + transform.up + transform.forward;
            // The probe sphere sits a small step inside the new box along its diagonal, so
            // touching the neighbouring cell's surface does not count as a hit.
            var direction = sumDirection.normalized;
            if (Physics.CheckSphere(spawnPoint + direction * CHECK_SPHERE_DIRECTION_OFFSET, CHECK_SPHERE_RADIUS))
                return false;

            // Checks a point along the diagonal at 1/2.2 of the target's x size from the spawn
            // corner.
            if (CheckIfOutOfBounds(spawnPoint + direction * (target.size.x / 2.2f)))
                return false;

            // All eight corners of the new box must lie inside the shape.
            Vector3[] points = Cube.GetCornersPoints(transform, target.size, spawnPoint, true);
            for (int i = 0; i < 8; i++)
            {
                if (CheckIfOutOfBounds(points[i]))
                    return false;
            }

            // Ray's endpoint is the center of the new target box
            Vector3 rayEnd = points[0] + transform.right * target.halfSize.x + transform.up * target.halfSize.y + transform.forward * target.halfSize.z;
            Ray ray;
            float distance = 0f;

            result = true;
            direction = (rayEnd - spawnPoint).normalized;
            // The ray runs from just inside the spawn corner to the box centre; hits on the
            // neighbour cell's own transform are allowed.
            ray = new Ray(spawnPoint + direction * CHECK_SPHERE_DIRECTION_OFFSET, direction);
            distance = Vector3.Distance(rayEnd, ray.origin);
            //check for corner
            if (Physics.CheckSphere(ray.origin, CHECK_SPHERE_RADIUS))
            {
                result = false;
                return false;
            }

            //Check if any other object is blocking the way from corner to the other side.
            foreach (RaycastHit rh in Physics.RaycastAll(ray, distance))
            {
                if (rh.collider && rh.collider.transform != cells[cellID].target.transform)
                {
                    result = false;
                    return false;
                }
            }

            if (result == false)
                return false;

            return true;
        }

        private bool GetSubSpawningPoint(Face face, int cellID, out Vector3 spawnPoint, ITargetOrderedObject target)
        {
            spawnPoint = Vector3.zero;
            bool result = true;

            List<Vector3> possibleSpawnPoints = new List<Vector3>();
            Vector3 sumDirection = Vector3.zero;

            // Throws KeyNotFoundException for an excluded face, because AddFaces stores no entry
            // for it.
            int count = cells[cellID].subPoints[face].Length;
            Vector3[] points = new Vector3[count];
            cells[cellID].subPoints[face].CopyTo(points, 0);

            for (int i = 0; i < count; i++)
            {
                spawnPoint = points[i];

                //Validating to avoid collisions with edges
                sumDirection = transform.right + transform.up + transform.forward;
                // Unlike the corner pass, the offset direction here is not normalized, so the
                // probe lies about 1.73 times farther out for an axis-aligned box.
                if (Physics.CheckSphere(spawnPoint + sumDirection * CHECK_SPHERE_DIRECTION_OFFSET, CHECK_SPHERE_RADIUS))
                    continue;

                // Checks the point one whole target x size along the summed axes.
                if (CheckIfOutOfBounds(spawnPoint + sumDirection * target.size.x))
                    continue;

                Vector3[] corners = Cube.GetCornersPoints(transform, target.size, spawnPoint, true);
                result = true;

                for (int j = 0; j < 8; j++)
                {
                    if (CheckIfOutOfBounds(corners[j]))
                    {
                        result = false;
                        break;
                    }
                }

                if (result == false)
                    continue;

                // Ray's endpoint is the center of the new target box
                Vector3 rayEnd = spawnPoint + transform.right * target.halfSize.x + transform.up * target.halfSize.y + transform.forward * target.halfSize.z;
                Ray ray;

                Vector3[] facePoints = Cube.GetFacePoints(face, spawnPoint, transform, target.size);

                float distance = 0f;
                result = true;
                // Each of the four face points sends its own ray to the box centre, and any single
                // blocked ray rejects the candidate.
                for (int c = 0; c < 4; c++)
                {
                    sumDirection = (rayEnd - spawnPoint).normalized;
                    ray = new Ray(facePoints[c] + sumDirection * CHECK_SPHERE_DIRECTION_OFFSET, sumDirection);
                    distance = Vector3.Distance(rayEnd, ray.origin);

                    if (Physics.CheckSphere(ray.origin, CHECK_SPHERE_RADIUS))
                    {
                        result = false;
                        break;
                    }

                    foreach (RaycastHit rh in Physics.RaycastAll(ray, distance))
                    {
                        if (rh.collider && rh.collider.transform != cells[cellID].target.transform)
                        {
                            result = false;
                            break;
                        }
                    }
                }

                if (result)
                    possibleSpawnPoints.Add(spawnPoint);
            }

            if (possibleSpawnPoints.Count == 0)
                return false;

            Vector3 selected = Vector3.one * float.PositiveInfinity;
            Vector3 tempPoint;

            for (int i = 0; i < possibleSpawnPoints.Count; i++)
            {
                tempPoint = spawnObject.InverseTransformPoint(possibleSpawnPoints[i]);
                // Picks a candidate with lower or equal local y that also improves x or z; the
                // first one always passes against the infinite start.
                if (tempPoint.y <= selected.y)
                {
                    if (tempPoint.x < selected.x || tempPoint.z < selected.z)
                    {
                        selected = tempPoint;
                        spawnPoint = possibleSpawnPoints[i];
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Parents the target object to the new cell anchor.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="worldSpawnPoint"></param>
        /// <returns></returns>
        private bool SpawnElement(ITargetOrderedObject target, Vector3 worldSpawnPoint, Face face, out StorageCell cell)
        {
            // Rotation is reset before initialTransform is copied, so a later restore brings back
            // this reset rotation, not the one the object had before.
            target.transform.localRotation = Quaternion.identity;
            cell = new StorageCell();
            cell.target = target;
            cell.points = Cube.GetCornersPoints(spawnObject.transform, target.size, worldSpawnPoint, true);

            cell.initialTransform = new TransformData();
            cell.initialTransform.CopyFrom(target.transform);

            // The anchor is parented to the box and set at the spawn point; the target moves with
            // it only if it is already a child of the anchor.
            target.shapeAnchor.SetParent(transform);
            target.shapeAnchor.position = worldSpawnPoint;
            target.shapeAnchor.localRotation = Quaternion.identity;
            // Stores the target's world position after the anchor has moved.
            cell.position = target.transform.position;
            cell.AddFaces(_exclusions);

            return true;
        }

        /// <summary>
        /// Removes element with transform.
        /// </summary>
        /// <param name="transform"></param>
        public bool RemoveElement(Transform transform)
        {
            if (cells == null)
                return false;

            if (cells.Count == 0)
                return false;

            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].target.shapeAnchor == transform || cells[i].target.transform == transform)
                {
                    ResetAnchor(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes destroyed objects from the cell list.
        /// </summary>
        public void UpdateCellsAfterTargetDestroy()
        {
            for (int i = cells.Count - 1; i > -1; i--)
            {
                if (cells[i].target.IsDestroyed())
                {
                    cells.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Sorting of cell contents. Currently performs no sorting.
        /// </summary>
        /// <returns></returns>
        private bool SortContent()
        {
            return false;
        }

        /// <summary>
        /// Sets up an anchor for proper target parenting in cutting shape.
        /// </summary>
        /// <param name="target">The target with anchor.</param>
        /// <param name="customPoint">Use this to define your own origin</param>
        /// <param name="fromFace">or use pre-defined face</param>
        private void SetupAnchor(ITargetOrderedObject target, Vector3 customPoint, Face fromFace = Face.NONE)
        {
            if (fromFace == Face.NONE)
                target.shapeAnchor.position = target.transform.TransformPoint(-target.halfSize);
            else
                target.shapeAnchor.position = customPoint;

            // The anchor first takes the target's old parent so it stays in the same hierarchy
            // while the target is re-parented under it.
            target.shapeAnchor.SetParent(target.transform.parent);
            target.transform.SetParent(target.shapeAnchor);
            target.transform.localRotation = Quaternion.identity;

            target.shapeAnchor.SetParent(transform);
            // With the anchor at the target's minimum corner, a local offset of halfSize puts the
            // target's centre back where it was.
            target.transform.localPosition = target.halfSize;

            target.shapeAnchor.rotation = transform.rotation;
        }

        /// <summary>
        /// Resets parent of target by index.
        /// </summary>
        /// <param name="index">Index of storage point</param>
        private void ResetAnchor(int index)
        {
            Transform originTransform = cells[index].target.transform;
            // The target is returned to the anchor's parent, which is the box after SpawnElement,
            // and given its recorded world pose.
            originTransform.SetParent(cells[index].target.shapeAnchor.parent);
            originTransform.position = cells[index].initialTransform.position;
            originTransform.rotation = cells[index].initialTransform.rotation;
            cells.RemoveAt(index);
        }

        /// <summary>
        /// Resets parent of target of the given cell.
        /// </summary>
        /// <param name="cell">Storage cell.</param>
        private void ResetAnchor(StorageCell cell)
        {
            Transform originTransform = cell.target.transform;
            originTransform.SetParent(cell.target.shapeAnchor.parent);
            originTransform.position = cell.initialTransform.position;
            originTransform.rotation = cell.initialTransform.rotation;
            cells.Remove(cell);
        }

        /// <summary>
        /// Fits the box to its collider.
        /// </summary>
        public void FitToCollider()
        {
            var collider = GetComponent<Collider>();
            if (collider == null)
                return;

            // World-space bounds are used, so under rotation or scale the size is that of the
            // axis-aligned envelope.
            size = collider.bounds.size;
            center = transform.InverseTransformPoint(collider.bounds.center);
        }

        /// <summary>
        /// Returns true if the cutting plane settings are incomplete
        /// </summary>
        /// <returns></returns>
        public bool CuttingPlanePointsContainsNull()
        {
            if (cuttingPlanePoints == null || !useCuttingPlane)
                return true;
            // Reads exactly three entries; a shorter array throws IndexOutOfRangeException.
            for (int i = 0; i < 3; i++)
            {
                if (cuttingPlanePoints[i] == null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Origin postion accessor.
        /// </summary>
        public Vector3 origin => _origin;

        /// <summary>
        /// Draws only stored cells.
        /// </summary>
        public void DrawCells()
        {
            if (cells == null)
                return;

            if (cells.Count > 0)
            {
                float radius = 0.01f;

                for (int counter = 0; counter < cells.Count; counter++)
                {
                    Gizmos.color = Color.green;

                    foreach (var face in cells[counter].subPoints)
                    {
                        for (int faceCounter = 0; faceCounter < face.Value.Length; faceCounter++)
                        {
                            Gizmos.DrawSphere(face.Value[faceCounter], radius / 2);
                        }
                    }

                    Gizmos.color = Color.red;
                    for (int i = 0; i < 8; i++)
                    {
                        Gizmos.DrawSphere(cells[counter].points[i], radius);
                    }
                }
            }
        }

        public abstract void SwitchSpawn();

        /// <summary>
        /// Draws points which are used to spawn. Shape must contain empty element.
        /// </summary>
        public abstract void DrawPoints();

        /// <summary>
        /// Draws the storage shape.
        /// </summary>
        public abstract void DrawWired();

        /// <summary>
        /// Draws the storage shape using GL. To use, set shapes.wiredMaterial in box.
        /// </summary>
        public abstract void GL_DrawWired();

        /// <summary>
        /// Draws cutting planes.
        /// </summary>
        public abstract void DrawPlanes();

        public Vector3 halfSize => size / 2;

        /// <summary>
        /// Calculates type of current shape in runtime.
        /// </summary>
        public abstract OrderingType type { get; }

        /// <summary>
        /// Calculates volume of the shape.
        /// </summary>
        /// <returns>Volume of the shape.</returns>
        public abstract float Volume();

        /// <summary>
        /// Spawn point position in world space.
        /// </summary>
        public Vector3 worldSpawnPoint
        {
            get
            {
                return transform.TransformPoint(spawnOrigin);
            }
            set
            {
                // The setter stores the point in local space, so the spawn point then moves with
                // the box's transform.
                spawnOrigin = transform.InverseTransformPoint(value);
                if (spawnObject != null)
                {
                    spawnObject.position = value;
                }
            }
        }

        /// <summary>
        /// Point to check if out of shape.
        /// </summary>
        /// <param name="point">Point to check (in world coordinates)</param>
        /// <returns></returns>
        public abstract bool CheckIfOutOfBounds(Vector3 point);
    }
}
